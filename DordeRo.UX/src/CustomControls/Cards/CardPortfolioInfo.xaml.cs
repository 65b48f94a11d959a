/*
 * Shows one portfolio as a card with its name and its instruments, and lets the user rename the
 * portfolio, add instruments by drag and drop and remove them from a context menu. Each change is
 * applied to the portfolio fetched from the manipulator by Id, written to the database, and
 * followed by a Notify on the main data. The card attaches itself to that main data in Initialize,
 * and its Update rebuilds the list from the portfolio. The parameterless constructor only loads
 * the XAML, so Initialize must be called before any handler runs.
 */
using System.Windows;
using System.Windows.Controls;
using DordeRo.Domain.Brokers.UnifiedData;
using DordeRo.Domain.GlobalUI;
using DordeRo.Domain.Inheritance;
using DordeRo.UX.Helpers;

namespace DordeRo.UX.CustomControls.Cards
{
    public partial class CardPortfolioInfo : IObserver
    {
        private MainWindowManipulator windowManipulator;
        public Portfolio Portfolio { get; set; }
        private Broker Broker { get; set; }
        
        public CardPortfolioInfo() { InitializeComponent(); }
        public CardPortfolioInfo(Portfolio portfolio, Broker broker)
        {
            Broker = broker;
            InitializeComponent();
            // The manipulator is created before Initialize because Initialize relies on it for the
            // backtester instrument list and for attaching to the main data.
            windowManipulator = new MainWindowManipulator();
            Initialize(portfolio);
        }
        public void Initialize(Portfolio portfolio)
        {
            Portfolio = portfolio;
            LblTitle.Text = Portfolio.Name;
            TbxTitle.Text = Portfolio.Name;

            PopulateListbox();

            windowManipulator.GetMainData().Attach(this);
        }

        /// <summary>
        /// Backtester portfolios list instruments resolved through the manipulator, other
        /// portfolios their own Instrument objects; both are shown by FullTitle.
        /// </summary>
        private void PopulateListbox()
        {
            if (Portfolio.PortfolioBacktester)
            {
                ListDatasets.ItemsSource = Portfolio.GetInstruments(windowManipulator);
                ListDatasets.DisplayMemberPath = "FullTitle";
                ListDatasets.SelectedValuePath = "Id";
            }
            else
            {
                ListDatasets.ItemsSource = Portfolio.Instruments;
                ListDatasets.DisplayMemberPath = "FullTitle";
                ListDatasets.SelectedValuePath = "Id";
            }
            // Refresh makes the list re-read its items when the same collection is assigned again.
            ListDatasets.Items.Refresh();
        }

        private void BtnEditName_OnClick(object sender, RoutedEventArgs e)
        {
            PanelNameDisplay.Visibility = Visibility.Collapsed;
            PanelNameEdit.Visibility = Visibility.Visible;
        }

        private void BtnCancelName_OnClick(object sender, RoutedEventArgs e)
        {
            PanelNameDisplay.Visibility = Visibility.Visible;
            PanelNameEdit.Visibility = Visibility.Collapsed;
        }

        private void BtnSaveName_OnClick(object sender, RoutedEventArgs e)
        {
            // The database rename receives the portfolio while it still has its old Name, because
            // the in-memory name is only changed on the next line, before observers are notified.
            windowManipulator.GetDatabase().RenamePortfolio(TbxTitle.Text, windowManipulator.GetPortfolioById(Portfolio.Id));
            windowManipulator.GetPortfolioById(Portfolio.Id).Name = TbxTitle.Text;
            windowManipulator.GetMainData().Notify();
            LblTitle.Text = TbxTitle.Text;
            PanelNameDisplay.Visibility = Visibility.Visible;
            PanelNameEdit.Visibility = Visibility.Collapsed;
        }

        private void ListDatasets_OnDrop(object sender, DragEventArgs e)
        {
            // A drop that carries anything other than an Instrument is ignored.
            if (!(e.Data.GetData(typeof(Instrument)) is Instrument)) return;
            var port = windowManipulator.GetPortfolioById(Portfolio.Id);
            // Backtester portfolios keep only the instrument's Id, while other portfolios keep the
            // Instrument object itself; both kinds are also saved to the database.
            if (port.PortfolioBacktester)
            {
                var data = e.Data.GetData(typeof(Instrument)) as Instrument;
                windowManipulator.GetDatabase().AddInstrumentToPortfolio(port, data);
                port.AddInstrument(data.Id);
            }
            else
            {
                var data = e.Data.GetData(typeof(Instrument)) as Instrument;
                port.AddInstrument(data);
                windowManipulator.GetDatabase().AddInstrumentToPortfolio(port, data);
            }
          
            windowManipulator.GetMainData().Notify();
            // The drag-and-drop hint is shown only while the list is empty, and it is checked
            // after Notify has run.
            LblDragDropInfo.Visibility = ListDatasets.Items.Count > 0 ? Visibility.Collapsed : Visibility.Visible;
        }

        public void Update()
        {
            PopulateListbox();
        }

        private void MenuDeleteItem_OnClick(object sender, RoutedEventArgs e)
        {
            // A SelectedIndex of -1 means nothing is selected, so nothing is removed.
            if (ListDatasets.SelectedIndex != -1)
            {
                var port = windowManipulator.GetPortfolioById(Portfolio.Id);
                if (ListDatasets.SelectedItem is Instrument instrument)
                {
                    // The instrument is removed in memory by its Symbol and in the database by the
                    // Instrument itself.
                    port.RemoveInstrumentByTicker(instrument.Symbol);
                    windowManipulator.GetDatabase().RemoveInstrumentFromPortfolio(port, instrument);
                    windowManipulator.GetMainData().Notify();
                }
            }
        }
    }
}
