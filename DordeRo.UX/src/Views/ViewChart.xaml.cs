  /*
   * Lists instruments in LBDatasets and draws the selected one on ScxChart. One of the setup
   * methods must run before the list is used: Initialize(Broker) fills the list straight from the
   * broker's API, while the LogMessenger-based overloads bind the list to DataList, a filtered
   * copy of the full InitialDataList. UpdateInstrment and UpdateTradesList let outside code push
   * new instruments and trades into this state. Selecting an item either downloads candles through
   * the broker, when one is set, or charts stored data with its matching trades. Typing in the
   * search box filters locally or queries the broker.
   */
  using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DordeRo.Domain.Data;
using DordeRo.Domain.Enums;
using DordeRo.Domain.GlobalUI.Cards;
using DordeRo.Domain.Helpers;
using DordeRo.Domain.Brokers.UnifiedData;
using DordeRo.Domain.Inheritance;
using DordeRo.UX.Helpers;
using ListBox = System.Windows.Controls.ListBox;
using TextBox = System.Windows.Controls.TextBox;


namespace DordeRo.UX.Views {
    /// <summary>
    /// Interaction logic for ViewChart.xaml
    /// </summary>
    public partial class ViewChart : ExecutorChartsControl {
        /// <summary>
        /// Set only by the watchlist overload. When it is not null, it takes priority over
        /// TradesList whenever a selection is charted.
        /// </summary>
        private List<ITrade> AllTrades { get; set; }
        internal IEnumerable<ITrade> TradesList { get; set; }
        /// <summary>
        /// Unfiltered master list. Search rebuilds DataList from it, so an instrument missing here
        /// disappears after the next search.
        /// </summary>
        internal List<IInstrument> InitialDataList { get; set; }

        internal List<IInstrument> DataList { get;  set; }
        internal  Broker Broker { get; set; }

        /// <summary>
        /// True after InitializeExecutor and false after Initialize(LogMessenger). When true,
        /// search filters locally even if a Broker is set.
        /// </summary>
        private bool IsExecutor { get; set; }
        public LogMessenger Log { get; set; }

        public ViewChart() {
            InitializeComponent();

          
        }

        public void Initialize(Broker broker) {
            Broker = broker;


                // With no connection the list stays empty, but Broker is already assigned, so
                // searches still take the broker path.
                if(!Common.CheckForInternetConnection()) return;
                

                var instruments = Broker.APIInterface.GetInstruments();

                // Items are added straight to Items instead of bound through ItemsSource, which is
                // why OnSearch and SearchCallback clear and refill Items.
                LBDatasets.DisplayMemberPath = "DisplayName";
                LBDatasets.SelectedValuePath = "Symbol";
                foreach (var ins in instruments) {
                    LBDatasets.Items.Add(ins);
                }
            


        }

        public void Initialize(LogMessenger log) {
            Log = log;
                 
            ScxChart.Initialize(Log);

           MainWindowManipulator handler = new MainWindowManipulator();
           // Two separate lists hold the same instruments: DataList is what the ListBox shows, and
           // InitialDataList keeps the full set for search.
           DataList = new List<IInstrument>(handler.GetInstruments());
           InitialDataList = new List<IInstrument>(DataList);
            LBDatasets.DisplayMemberPath = "DisplayName";
            LBDatasets.SelectedValuePath = "Symbol";
            LBDatasets.ItemsSource = DataList;
            LBDatasets.Items.Refresh();
            IsExecutor = false;
            
        }

        public  void InitializeExecutor( LogMessenger log) {
            Log = log;
            // Executor mode starts empty; instruments arrive only through UpdateInstrment.
            InitialDataList  = new List<IInstrument>();
            DataList = new List<IInstrument>();
                   
            ScxChart.Initialize(Log, true);

            LBDatasets.DisplayMemberPath = "DisplayName";
            LBDatasets.SelectedValuePath = "Symbol";
            LBDatasets.ItemsSource = DataList;
            LBDatasets.Items.Refresh();
            IsExecutor= true;

            TbxSearch.Visibility = Visibility.Hidden;
         

        }

        public void Initialize(List<IInstrument> watchlist, List<ITrade> allTrades, LogMessenger log) {
            Log = log;
            // The caller's watchlist is kept by reference, so UpdateInstrment edits the caller's
            // list, while DataList is a copy.
            InitialDataList = watchlist;
            DataList = new List<IInstrument>(watchlist);
            ScxChart.Initialize(Log,true);
            AllTrades = allTrades;

            LBDatasets.DisplayMemberPath = "DisplayName";
            LBDatasets.SelectedValuePath = "Symbol";
            LBDatasets.ItemsSource = DataList;
            LBDatasets.Items.Refresh();
          
        }

        public override void UpdateInstrment(IInstrument instrument) {
            // Upsert keyed by Symbol: every entry with that symbol is removed and the new one
            // appended. For example, A,B followed by a new B becomes A,B(new).
            if(!InitialDataList.Any(x=> x.Symbol==instrument.Symbol))
            InitialDataList.Add(instrument);
            else
            {
                InitialDataList.RemoveAll(x => x.Symbol == instrument.Symbol);
                InitialDataList.Add(instrument);
            }

            // The instrument is added to DataList even if it does not match the current search
            // text.
            if (!DataList.Any(x => x.Symbol == instrument.Symbol))
                DataList.Add(instrument);
            else
            {
                DataList.RemoveAll(x => x.Symbol == instrument.Symbol);
                DataList.Add(instrument);
            }
           
            LBDatasets.Items.SortDescriptions.Add(new System.ComponentModel.SortDescription("Symbol", System.ComponentModel.ListSortDirection.Ascending));
            LBDatasets.Items.Refresh();

        }

        public override void UpdateTradesList(IEnumerable<ITrade> trades) {
            // Only stored; it is read on the next selection when AllTrades is null.
            TradesList = trades;

        }

        /// <summary>
        /// With a broker, four timeframes are fetched one after another (2000 candles each, ending
        /// now) and stored on the instrument, and the chart opens on h1, the first in the list.
        /// Without a broker, the chart uses the instrument's main timeframe and shows only trades
        /// whose instrument Id matches.
        /// </summary>
        private async void LBDatasets_OnSelectionChanged(object sender, SelectionChangedEventArgs e) {
            // A cleared selection, such as after Items.Clear in SearchCallback, charts nothing.
            if(((ListBox)sender).SelectedItem != null) {
                IInstrument selectedData = ((ListBox)sender).SelectedItem as IInstrument;

                Timeframes chartTF = selectedData.MainTimeframe;


                if(Broker != null) {

                    List<Timeframes> tfs = new List<Timeframes>{ Timeframes.h1, Timeframes.h4, Timeframes.D, Timeframes.W };


                    foreach(var tf in tfs) {

                        // The four requests are awaited one at a time, so the chart is set only
                        // after all have returned.
                        var data = await Broker.APIInterface.GetCandles((Instrument)selectedData, tf, 2000, DateTime.Now);

                        OHLCDataList datalist = new OHLCDataList();
                        datalist.Initialize(tf, data, Log);
                        selectedData.AddOrUpdateDataList(datalist);
                    }
                    ScxChart.SetData(selectedData, tfs.First(), false);
                }
                else {
                    if(selectedData != null) {
                        if(AllTrades != null) {

                            // Only trades whose instrument Id equals the selected instrument's Id
                            // are passed to the chart.
                            ScxChart.SetData(selectedData, chartTF, AllTrades.Where(x => x.Instrument.Id == selectedData.Id).ToList(),true);
                        }
                        else if(TradesList != null && TradesList.Any()) {

                            var trades = TradesList.Where(x => x.Instrument.Id.Equals(selectedData.Id)).ToList();
                            ScxChart.SetData(selectedData, chartTF, trades, true);
                        }
                        else {
                            ScxChart.SetData(selectedData, chartTF, true);
                        }

                    }
                }

                // Runs after either path for every non-null selection.
                ScxChart.SCXPriceChart.ZoomIn();
                ScxChart.SCXPriceChart.ZoomOut();
            }

        }

        private void TbxSearch_OnTextChanged(object sender, TextChangedEventArgs e) {

            if(Broker == null || IsExecutor) {
                try {
                    String query = TbxSearch.Text;
                    // Case-insensitive substring match on Symbol, so "eur" keeps "EURUSD", and an
                    // empty query keeps every instrument. Any exception, for instance from a null
                    // Symbol, leaves the previous list shown.
                    DataList = new List<IInstrument>(InitialDataList.Where(x=> x.Symbol.ToLower().Contains(query.ToLower()) || x.Symbol.ToLower().Contains(query.ToLower()) ).ToList());

                    LBDatasets.ItemsSource = DataList;
                    LBDatasets.Items.Refresh();

                }
                catch(Exception) {
                    // ignored
                }
            }
            else {
                OnSearch(sender, e);
            }
           

        }

        private void OnSearch(object sender, TextChangedEventArgs e) {

            

            String query = TbxSearch.Text;


            // A non-empty query with a connection searches asynchronously and delivers results to
            // SearchCallback; otherwise the full instrument list is reloaded synchronously.
            if(!string.IsNullOrEmpty(query) && Common.CheckForInternetConnection()) {
                Broker.APIInterface.SearchInstruments(SearchCallback, query);
            }
            else {
                List<Instrument> searchResults = Broker.APIInterface.GetInstruments();
                LBDatasets.Items.Clear();
                foreach(var item in searchResults)
                    LBDatasets.Items.Add(item);

            }


        }

        private void SearchCallback(List<Instrument> searchResults) {
            // Clearing Items drops the selection, which the selection handler ignores.
            LBDatasets.Items.Clear();
            foreach(var item in searchResults)
                LBDatasets.Items.Add(item);
        }
    }
}
