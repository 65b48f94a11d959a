/*
 * Shows one instrument's bars in a StockChartX price chart, with timeframe buttons, price-style
 * and indicator pickers, drawing tools and optional trade markers. Callers construct the control,
 * call Initialize to start the background updater, then give it data with SetData (which renders)
 * or SetInitialData (which does not). RenderChart builds the series, the indicator checklist and
 * the trade markers, then sets IsRendered. Only after that does the worker, at most once every
 * five seconds, copy the newest bar into the last chart record on the UI thread. AddIndicator and
 * RemoveIndicator share one series-naming scheme, built from an indicator's type and settings, so
 * whatever one adds the other can find again.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using DordeRo.Domain.Analysis.TechnicalAnalysis;
using DordeRo.Domain.Analysis.TechnicalAnalysis.TAIndicators;
using static DordeRo.Domain.Analysis.TechnicalAnalysis.TAIndicators.IndicatorTrendlines;
using DordeRo.Domain.Data;
using DordeRo.Domain.Enums;
using DordeRo.Domain.Helpers;
using static DordeRo.Domain.Helpers.Constants;
using DordeRo.Domain.Inheritance;
using JackLeitch.RateGate;
using MaterialDesignThemes.Wpf;
using M4.StockChartX;
using M4.StockChartX.LineStudies;

namespace DordeRo.Domain.GlobalUI.Cards
{
    /// <summary>
    /// Interaction logic for CardPriceChart.xaml
    /// </summary>
    public partial class CardPriceChart : UserControl
    {
        /// <summary>
        /// Instrument whose data lists feed the chart; its Symbol is the series name passed to
        /// AddNew*Series and the prefix of the ".close"/".high"/".low"/".volume" series the updater
        /// edits.
        /// </summary>
        public IInstrument ActiveDataSet { get; set; }
        /// <summary>
        /// Bar list being drawn. Timeframe buttons and the price-style box replace it, and the
        /// background worker reads it, so it is shared between the UI thread and the worker thread.
        /// </summary>
        public OHLCDataList ActiveDataList { get; set; }
        public PriceStyleEnum ActiveStyle { get; set; }

        /// <summary>
        /// Trades are drawn only if DrawTrades is true when RenderChart runs; a null list draws
        /// nothing.
        /// </summary>
        public IEnumerable<ITrade> TradesList { get; set; }
        public bool DrawTrades { get; set; }

        /// <summary>
        /// Set only in Rb_Checked; the Candle branch of the price-style handler uses it to reload
        /// the list for the chosen timeframe.
        /// </summary>
        public Timeframes Timeframe { get; set; }
        /// <summary>
        /// Stays Undefined until a timeframe button is checked. After that, SetData uses it instead
        /// of the timeframe it is passed, as long as the instrument has a list for it.
        /// </summary>
        public Timeframes LastTF { get; set; }

        public AbortableBackgroundWorker UpdaterWorker { get; set; }
        /// <summary>
        /// False until the first RenderChart finishes. The worker does nothing but wait at the rate
        /// gate while it is false.
        /// </summary>
        public bool IsRendered { get; set; }

        /// <summary>
        /// Paces the updater loop so it does not spin.
        /// </summary>
        public RateGate BarUpdaterRateGate { get; set; }

        public LogMessenger Log { get; set; }

        public CardPriceChart()
        {
            InitializeComponent();

            // One caller through per five-second window, so the worker edits the last bar at most
            // once every five seconds.
            BarUpdaterRateGate = new RateGate(1, TimeSpan.FromSeconds(5));

            IsRendered = false;
            
            // The Key is the text shown in the box and the Value is what SelectedValue returns;
            // RenderChart tests the index instead, and index 1 is the "Line" entry.
            var priceStyles = new Dictionary<string, PriceStyleEnum>
            {
                {"Candles", PriceStyleEnum.Candle},
                {"Line", PriceStyleEnum.Line}
            };
            CbxPriceStyle.ItemsSource = priceStyles;
            CbxPriceStyle.DisplayMemberPath = "Key";
            CbxPriceStyle.SelectedValuePath = "Value";
            // Setting the index raises SelectionChanged, but ActiveDataSet is still null here, so
            // CbxPriceStyle_SelectionChanged returns without rendering.
            CbxPriceStyle.SelectedIndex = 0;
        }

        /// <summary>
        /// Set by the SetData overload that takes a trade list and read by RenderChart. When false,
        /// the instrument's available indicators are left out of the checklist.
        /// </summary>
        private bool AddDefaultIndis = false;

        /// <summary>
        /// Must run after construction and before data is set. It checks the arrow cursor, and its
        /// handler turns crosshairs off until RenderChart turns them back on. It then starts the
        /// updater, which stays idle until IsRendered is true.
        /// </summary>
        public void Initialize(LogMessenger log)
        {
            Log = log;
            DrawTrades = false;
            RBCursorArrow.IsChecked = true;
            // Clears any remembered timeframe, so the next SetData uses the timeframe its caller
            // passes.
            LastTF = Timeframes.Undefined;

            UpdaterWorker = new AbortableBackgroundWorker();
            UpdaterWorker.WorkerSupportsCancellation = true;
            UpdaterWorker.DoWork += UpdaterWorker_DoWork;
            // DoWork runs on a thread-pool thread, so the loop below runs off the UI thread for
            // the life of the worker.
            UpdaterWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Same start-up as the other overload, except the caller chooses whether RenderChart draws
        /// TradesList.
        /// </summary>
        public void Initialize(LogMessenger log, bool drawTrades)
        {
            Log = log;
            DrawTrades = drawTrades;
            RBCursorArrow.IsChecked = true;
            LastTF = Timeframes.Undefined;

            UpdaterWorker = new AbortableBackgroundWorker();
            UpdaterWorker.WorkerSupportsCancellation = true;
            UpdaterWorker.DoWork += UpdaterWorker_DoWork;
            UpdaterWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Loops until cancellation is requested. Each pass waits at the rate gate, then, if a
        /// chart is rendered, writes the newest bar of ActiveDataList over the chart's last record.
        /// </summary>
        private void UpdaterWorker_DoWork(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            while (!UpdaterWorker.CancellationPending)
            {
                // Blocks this thread until the gate admits another call (about every five
                // seconds), so each pass of the loop is spaced by the gate.
                BarUpdaterRateGate.WaitToProceed();

                if (IsRendered && ActiveDataSet != null && ActiveDataList != null)
                {
                    var entry = ActiveDataList.GetLastBar();
                    if (entry == null) return;

                    // The chart must be edited and redrawn on the UI thread; Invoke blocks this worker until
                    // the redraw is done, so passes cannot overlap.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        // Read again on the UI thread so the bar matches the series currently shown.
                        var bar = ActiveDataList?.GetLastBar();
                        if (!IsRendered || ActiveDataSet == null || bar == null) return;

                        // ref bar count, so if more datasets with timeframes are added it doesnt destroy the order
                        SCXPriceChart.StockChartX.EditValueByRecord(ActiveDataSet.Symbol + ".close",SCXPriceChart.StockChartX.RecordCount-1, bar.Close);
                        SCXPriceChart.StockChartX.EditValueByRecord(ActiveDataSet.Symbol + ".high", SCXPriceChart.StockChartX.RecordCount-1, bar.High);
                        SCXPriceChart.StockChartX.EditValueByRecord(ActiveDataSet.Symbol + ".low", SCXPriceChart.StockChartX.RecordCount-1, bar.Low);
                        SCXPriceChart.StockChartX.EditValueByRecord(ActiveDataSet.Symbol + ".volume", SCXPriceChart.StockChartX.RecordCount-1, (double)bar.Volume);

                        // One redraw after all four edits, so the last candle changes in a single
                        // step.
                        SCXPriceChart.StockChartX.Update();
                    });
                }
            }
        }

        /// <summary>
        /// Same as the two-argument overload with no trades.
        /// </summary>
        public void SetInitialData(IInstrument data)
        {
            SetInitialData(data, null);
        }

        /// <summary>
        /// Stores the instrument and its MainTFData list but does not draw; RenderChart or the
        /// Render button must follow. ActiveStyle becomes Candle while the price-style box keeps
        /// its selection.
        /// </summary>
        public void SetInitialData(IInstrument data, IEnumerable<ITrade> tradeList)
        {
            ActiveStyle = PriceStyleEnum.Candle;
            
            TradesList = tradeList;
            ActiveDataSet = data;
            ActiveDataList = ActiveDataSet.MainTFData;
        }

        /// <summary>
        /// Once the user has picked a timeframe, that choice wins over the one passed in when the
        /// instrument has data for it, so switching instruments keeps the same timeframe.
        /// </summary>
        public void SetData(IInstrument data, Timeframes timeframe, bool addDefaultIndis = false)
        {
            if (LastTF != Timeframes.Undefined && data.DataLists.Any(x => x.Timeframe == LastTF))
            {
                timeframe = LastTF;
            }

            // Passes a null trade list, so any trades set earlier are dropped before the chart is
            // redrawn.
            SetData(data, timeframe, null, addDefaultIndis);
        }

        /// <summary>
        /// Picks the list for the chosen timeframe, rebuilds one radio button per available
        /// timeframe, then renders. LastTF takes priority over the timeframe argument, in the same
        /// way as in the overload above.
        /// </summary>
        public void SetData(IInstrument data, Timeframes timeframe, List<ITrade> tradeList, bool addDefaultIndis = false)
        {
            if (LastTF != Timeframes.Undefined && data.DataLists.Any(x => x.Timeframe == LastTF))
            {
                timeframe = LastTF;
            }

            AddDefaultIndis = addDefaultIndis;

            TradesList = tradeList;
            ActiveDataSet = data;
            // SingleOrDefault throws if two lists share this timeframe. If none match,
            // ActiveDataList is null and no button below gets checked.
            ActiveDataList = ActiveDataSet.DataLists.SingleOrDefault(x => x.Timeframe == timeframe);

            // Buttons from the previous instrument are dropped, so the row always matches
            // ActiveDataSet's lists.
            CCTimeframes.Items.Clear();
            // Ordered by the enum's value, so buttons follow the Timeframes declaration order, not
            // the list order.
            foreach (var tf in ActiveDataSet.DataLists.OrderBy(x => x.Timeframe))
            {
                var rb = new RadioButton();
                // Keeps the text after the last dot; a plain enum name such as "H1" has no dot and
                // stays whole.
                rb.Name = tf.Timeframe.ToString().Split('.').Last();
                rb.Content = tf.Timeframe.ToString().Split('.').Last();
                rb.GroupName = "tfs";
                // The enum value rides in Tag, and Rb_Checked reads it back to find the list.
                rb.Tag = tf.Timeframe;
                // The handler is attached before IsChecked is set below, so checking the matching
                // button runs it.
                rb.Checked += Rb_Checked;

                if (rb.Tag.Equals(timeframe))
                {
                    // Setting IsChecked raises Checked at once, so Rb_Checked sets Timeframe and
                    // LastTF, reloads ActiveDataList and renders, all before the RenderChart call
                    // after the loop. Programmatic selection therefore also records LastTF.
                    rb.IsChecked = true;
                }

                CCTimeframes.Items.Add(rb);
            }
            
            // Second render for this call when a button matched; the only render when none did.
            RenderChart();
        }

        private void Rb_Checked(object sender, RoutedEventArgs e)
        {
            var rb = sender as RadioButton;
            // Tag holds a boxed Timeframes, which "as Timeframes?" unboxes; any other Tag gives
            // null and the click is ignored.
            var tf = rb.Tag as Timeframes?;
            if (tf != null)
            {
                Timeframe = tf.Value;
                // Remembered so that SetData on another instrument keeps this timeframe when that
                // instrument has it.
                LastTF = Timeframe;
                ActiveDataList = ActiveDataSet.DataLists.SingleOrDefault(x => x.Timeframe == tf.Value);
                RenderChart();
            }
        }

        /// <summary>
        /// Adds the price series in the chosen style, initializes the chart, and fills the
        /// indicator checklist with the instrument's indicators (when AddDefaultIndis is set) and
        /// three fixed extras. It then draws trades if asked, hides the overlay and sets
        /// IsRendered, which lets the worker start editing the last bar.
        /// </summary>
        public void RenderChart()
        {
            // Crosshairs are the default after every render, even if the arrow cursor was chosen
            // before.
            RBCursorCrossHairs.IsChecked = true;

            SCXPriceChart.Visibility = Visibility.Visible;

            // Index 1 is the "Line" entry; any other index, including Candles, draws OHLC bars.
            if (CbxPriceStyle.SelectedIndex == 1)
            {
                SCXPriceChart.AddNewLineSeries(ActiveDataSet.Symbol, Common.GetM4LineList(ActiveDataList));
            }
            else
            {
                // PairDecimals is passed along with the bars, for the instrument's price
                // precision.
                SCXPriceChart.AddNewOHLCSeries(ActiveDataSet.Symbol, Common.GetM4DataList(ActiveDataList), ActiveDataSet.PairDecimals);
            }

            // Called after the series is added, with the logger given to Initialize.
            SCXPriceChart.Initialize(Log);
            
            var checkBoxItems = new List<CheckComboBoxItem>();
            // Fills AvailableIndicators, which is read right after, so this call must come first.
            ActiveDataSet.CollectAvailableIndicators();
            if (ActiveDataSet.AvailableIndicators != null && AddDefaultIndis)
            {
                foreach (var availableIndicator in ActiveDataSet.AvailableIndicators)
                {
                    var ischecked = false;
                    // Only objects of exactly type TAIndicator are drawn and ticked at once.
                    // Subclass instances are listed unchecked and only drawn when the user ticks
                    // them.
                    if (availableIndicator.GetType() == typeof(TAIndicator))
                    {
                        AddIndicator(availableIndicator);
                        ischecked = true;
                    }
                    // Same title formula as AddIndicator and RemoveIndicator, so the checklist
                    // entry, series names and removal keys agree. For example, type RSI with
                    // settings [14] gives "RSI 14".
                    var indiTitle = $"{availableIndicator.Type.ToString().Split('.').Last()} {String.Join(";", availableIndicator.Settings.Select(x => x.ToString().Split('.').Last()))}";
                    checkBoxItems.Add(new CheckComboBoxItem(indiTitle, availableIndicator, ischecked));
                }
            }

            // The three extras below are always appended, unchecked, whatever AddDefaultIndis is.
            // Each has one value, 0, so ticking it creates one series named by its title, in a new
            // panel below the chart.
            var globalsunspots = new TAIndicator
            {
                Type = Indicators.QuandlSunspots,
                Settings = new List<object>
                {
                    "D"
                },
                PaintLocation = IndicatorLocations.BelowChartNoRange,
                ValueColors = new List<Color>
                {
                    SCXPriceChart.ChartSettings.EMA50Color,
                },
                Values = new List<object>
                {
                    0
                }
            };
            // Through AddIndicator's formula this series is named "QuandlSunspots D"; the text
            // here is only the checklist label.
            var globssunspotitem = new CheckComboBoxItem("Sunspots", globalsunspots, false);
            checkBoxItems.Add(globssunspotitem);

            // Settings carry the symbol, so the series title and any cached per-bar results are
            // tied to this instrument.
            var rbpc = new TAIndicator
            {
                Type = Indicators.RobinhoodPopularityCorrelation,
                Settings = new List<object>
                {
                    ActiveDataSet.Symbol,
                },
                PaintLocation = IndicatorLocations.BelowChartNoRange,
                ValueColors = new List<Color>
                {
                    SCXPriceChart.ChartSettings.EMA50Color,
                },
                Values = new List<object>
                {
                    0
                }
            };
            var rbpctem = new CheckComboBoxItem("Robinhood Popularity Correlation", rbpc, false);
            checkBoxItems.Add(rbpctem);

            CbxIndicators.ItemsSource = checkBoxItems;

            var rbp = new TAIndicator
            {
                Type = Indicators.RobinhoodPopularity,
                Settings = new List<object>
                {
                    ActiveDataSet.Symbol,
                },
                PaintLocation = IndicatorLocations.BelowChartNoRange,
                ValueColors = new List<Color>
                {
                    SCXPriceChart.ChartSettings.EMA50Color,
                },
                Values = new List<object>
                {
                    0
                }
            };
            var rbptem = new CheckComboBoxItem("Robinhood Popularity", rbp, false);
            checkBoxItems.Add(rbptem);

            CbxIndicators.ItemsSource = checkBoxItems;

            // Both the flag and a non-null list are needed for markers to be drawn.
            if (DrawTrades)
            {
                if (TradesList != null)
                {
                    foreach (var trade in TradesList)
                    {
                        DrawTrade(trade);
                    }
                }
            }

            Overlay.Visibility = Visibility.Collapsed;

            // Set last, so the worker does not edit records until the series and indicators above
            // exist.
            IsRendered = true;
        }

        /// <summary>
        /// Adds one indicator to the chart. It picks or adds a panel, pre-creates one series for
        /// each numeric default value, then walks every bar appending the bar's indicator values by
        /// date, or placing markers for the marker locations. Series are named title, title_1,
        /// title_2 by value position, and title_Id for trendlines; RemoveIndicator depends on the
        /// same names.
        /// </summary>
        public void AddIndicator(TAIndicator indi)
        {
            var indiTitle = $"{indi.Type.ToString().Split('.').Last()} {String.Join(";", indi.Settings.Select(x => x.ToString().Split('.').Last()))}";
            var cnt = 0;

            // Paired with Melt and Update at the end of the method, around all the series and
            // value changes below.
            SCXPriceChart.StockChartX.Freeze();

            // Stays 0, the main price panel, for the main-chart locations, so their series overlay
            // the price.
            var added_panel_idx = 0;

            switch (indi.PaintLocation)
            {
                case IndicatorLocations.BelowChartNoRange:
                    var panel = SCXPriceChart.StockChartX.AddChartPanel(ChartPanel.PositionType.Last);
                    added_panel_idx = panel.Index;
                    break;
                case IndicatorLocations.BelowChartRange_0_100:
                case IndicatorLocations.BelowChartRange_neg100_100:
                    var apanel = SCXPriceChart.StockChartX.AddChartPanel(ChartPanel.PositionType.Last);
                    added_panel_idx = apanel.Index;

                    // Zero-thickness series filled below with the fixed bounds on every bar. They
                    // are invisible, but their values keep the range ends in the panel's data.
                    var absTopSeries = SCXPriceChart.StockChartX.AddSeries(indiTitle + "_absoluteTop", added_panel_idx);
                    absTopSeries.StrokeThickness = 0;
                    absTopSeries.StrokeColor = SCXPriceChart.ChartSettings.Crosshairs;
                    
                    var absBotSeries = SCXPriceChart.StockChartX.AddSeries(indiTitle + "_absoluteBot", added_panel_idx);
                    absBotSeries.StrokeThickness = 0;
                    absBotSeries.StrokeColor = SCXPriceChart.ChartSettings.Crosshairs;
                    break;
            }

            // After a panel is added, all panels below the main one (index above 0) are resized to
            // share the space equally.
            var subPanels = SCXPriceChart.StockChartX.PanelsCollection.Where(x => x.Index > 0);
            if (subPanels.Any()) //if sub panel
            {
                SCXPriceChart.StockChartX.PanelsContainer.ResizePanels(
                    PanelsContainer.ResizeType.SplittersDistributeEqually, subPanels);
            }

            switch (indi.PaintLocation)
            {
                case IndicatorLocations.MainChart:
                case IndicatorLocations.MainChartNoRisers:
                case IndicatorLocations.BelowChartNoRange:
                case IndicatorLocations.BelowChartRange_0_100:
                case IndicatorLocations.BelowChartRange_neg100_100:

                    // cnt counts every default value, numeric or not, so the suffix always matches
                    // the value's position. For example, values [0, "x", 0] create "T" and "T_2",
                    // and no "T_1".
                    foreach (var val in indi.Values)
                    {
                        // Values are turned into invariant-culture text and parsed, so only
                        // entries that read as numbers get a series.
                        if (Common.TryParseDoubleNullable(Convert.ToString(val, CultureInfo.InvariantCulture)).HasValue)
                        {
                            var seriesAdded = SCXPriceChart.StockChartX.AddSeries(indiTitle + (cnt > 0 ? $"_{cnt}" : string.Empty), added_panel_idx);
                            seriesAdded.StrokeThickness = indi.LineThickness;
                            Color col = (Color)ColorConverter.ConvertFromString("#000000");
                            if (indi.ValueColors != null && indi.ValueColors.Any())
                            {
                                try
                                {
                                    // An index past the end of ValueColors throws and the catch
                                    // swallows it, so that series stays black. For example, three
                                    // values with two colors give a black third line.
                                    col = indi.ValueColors[cnt];
                                }
                                catch (Exception)
                                {
                                }
                            }
                            seriesAdded.StrokeColor = col;

                            // This location draws the same values as dots instead of a line.
                            if (indi.PaintLocation == IndicatorLocations.MainChartNoRisers)
                            {
                                seriesAdded.SeriesType = SeriesTypeEnum.Dot;
                            }
                        }

                        cnt++;
                    }

                    break;
            }

            // Walks every bar in the shown list, so the indicator covers the whole history, one
            // appended value per series per bar.
            foreach (var bar in ActiveDataList.Data)
            {
                // Reuses a result already stored on the bar when its type matches and its settings
                // match element by element with Equals. A boxed 14 matches 14, but 14 does not
                // match 14.0.
                var ind =
                    bar.Indicators.Values.FirstOrDefault(
                        x => x.Type == indi.Type && x.Settings.SequenceEqual(indi.Settings));
                if (ind == null)
                {
                    // Computed for this bar index only when nothing is cached.
                    ind = TA.GetIndicator(ActiveDataList, bar.BarIndex, indi.Type, indi.Settings.ToArray());
                }

                // A null result skips the bar entirely, including the range bounds.
                if (ind != null)
                {
                    switch (indi.PaintLocation)
                    {
                        case IndicatorLocations.BelowChartRange_neg100_100:
                            SCXPriceChart.StockChartX.AppendValue(indiTitle + "_absoluteTop", bar.Date, 100);
                            SCXPriceChart.StockChartX.AppendValue(indiTitle + "_absoluteBot", bar.Date, -100);
                            break;
                        case IndicatorLocations.BelowChartRange_0_100:
                            SCXPriceChart.StockChartX.AppendValue(indiTitle + "_absoluteTop", bar.Date, 100);
                            SCXPriceChart.StockChartX.AppendValue(indiTitle + "_absoluteBot", bar.Date, 0);
                            break;
                    }

                    // Same position-based suffixes as the pre-creation loop, so each value lands
                    // in the series made for its position.
                    var subcnt = 0;
                    foreach (var val in ind.Values)
                    {
                        var updseriesName = indiTitle;
                        if (subcnt > 0)
                        {
                            updseriesName = indiTitle + $"_{subcnt}";
                        }
                        subcnt++;

                        switch (indi.PaintLocation)
                        {
                            case IndicatorLocations.MainChart:
                            case IndicatorLocations.MainChartNoRisers:
                            case IndicatorLocations.BelowChartNoRange:
                            case IndicatorLocations.BelowChartRange_0_100:
                            case IndicatorLocations.BelowChartRange_neg100_100:
                                double? valToAdd;
                                // A trendline gets its own series named by its Id instead of its
                                // position, so several trendlines on one bar do not share a
                                // series.
                                if (val.GetType() == typeof(Trendline))
                                {
                                    var cast = val as Trendline;
                                    valToAdd = Common.TryParseDoubleNullable(cast.Value.ToString(CultureInfo.InvariantCulture));
                                    updseriesName = indiTitle + "_" + cast.Id;
                                }
                                else
                                {
                                    valToAdd = Common.TryParseDoubleNullable(Convert.ToString(val, CultureInfo.InvariantCulture));
                                }

                                // Values that do not parse as numbers add nothing for this bar.
                                if (valToAdd.HasValue)
                                {
                                    var existingSeries = SCXPriceChart.StockChartX.GetSeriesByName(updseriesName);
                                    // Created here only when the pre-creation loop made no series
                                    // for this name, as with new trendline Ids or positions whose
                                    // default value was not numeric.
                                    if (existingSeries == null)
                                    {
                                        var seriesAdded = SCXPriceChart.StockChartX.AddSeries(updseriesName, added_panel_idx);
                                        seriesAdded.StrokeThickness = indi.LineThickness;
                                        Color col = (Color)ColorConverter.ConvertFromString("#000000");
                                        if (indi.ValueColors != null && indi.ValueColors.Any())
                                        {
                                            try
                                            {
                                                col = indi.ValueColors[cnt];
                                            }
                                            catch (Exception)
                                            {
                                            }
                                        }
                                        seriesAdded.StrokeColor = col;

                                        if (indi.PaintLocation == IndicatorLocations.MainChartNoRisers)
                                        {
                                            seriesAdded.SeriesType = SeriesTypeEnum.Dot;
                                        }
                                    }

                                    // Appended by bar date, so each point lines up with its bar on
                                    // the time axis.
                                    SCXPriceChart.StockChartX.AppendValue(updseriesName, bar.Date, valToAdd);
                                }

                                break;
                            case IndicatorLocations.MainChartHighDiamonds:
                                // The unboxing cast needs a boxed int; any other type throws. Per
                                // the branches below, -1 puts the marker at the bar's low, 1 at
                                // its high and 0 draws nothing.
                                var myInt = (int)val;
                                if (myInt != 0)
                                {
                                    var diamondBrush = new SolidColorBrush(System.Windows.Media.Colors.Blue);
                                    string diamondFontName = "Wingdings";
                                    FontFamily diamondFont = new FontFamily(diamondFontName);
                                    var diamondArgs = new object[] { char.ToString('t') };
                                    // The series name is the object's key, which lets
                                    // RemoveIndicator clear these markers with
                                    // ClearAllObjectsByKey.
                                    var diamondObj = SCXPriceChart.PaintObject(LineStudy.StudyTypeEnum.StaticText, updseriesName, diamondBrush, 0, diamondArgs);
                                    var diamond = (StaticText)diamondObj;
                                    diamond.SetArgs(diamondArgs);
                                    diamond.FontName = diamondFontName;
                                    diamond.FontFamily = diamondFont;
                                    diamond.Foreground = diamondBrush;
                                    if (myInt == -1)
                                    {
                                        diamond.SetXYValues(bar.BarIndex, bar.Low, bar.BarIndex, bar.Low);
                                    }
                                    if (myInt == 1)
                                    {
                                        diamond.SetXYValues(bar.BarIndex, bar.High, bar.BarIndex, bar.High);
                                    }
                                }

                                break;
                            case IndicatorLocations.MainChartUpDownArrows:
                                var aInt = (int)val;
                                // 1 paints a LightGreen glyph and -1 a LightRed one, both anchored
                                // at the bar's low. Any other value paints nothing.
                                switch (aInt)
                                {
                                    case 1:
                                        var upBrush = new SolidColorBrush(DordeRo.Domain.Helpers.Constants.Colors.LightGreen);
                                        string upFontName = "Wingdings";
                                        FontFamily upFont = new FontFamily(upFontName);
                                        var upArgs = new object[] { char.ToString((char)0xe9) };
                                        var upObj = SCXPriceChart.PaintObject(LineStudy.StudyTypeEnum.StaticText, updseriesName, upBrush, 0, upArgs);
                                        var upArrow = (StaticText)upObj;
                                        upArrow.SetArgs(upArgs);
                                        upArrow.FontName = upFontName;
                                        upArrow.FontFamily = upFont;
                                        upArrow.Foreground = upBrush;
                                        upArrow.SetXYValues(bar.BarIndex, bar.Low, bar.BarIndex, bar.Low);
                                        break;
                                    case -1:
                                        var downBrush = new SolidColorBrush(DordeRo.Domain.Helpers.Constants.Colors.LightRed);
                                        string downFontName = "Wingdings";
                                        FontFamily downFont = new FontFamily(downFontName);
                                        var downArgs = new object[] { char.ToString((char)0xea) };
                                        var downObj = SCXPriceChart.PaintObject(LineStudy.StudyTypeEnum.StaticText, updseriesName, downBrush, 0, downArgs);
                                        var downArrow = (StaticText)downObj;
                                        downArrow.SetArgs(downArgs);
                                        downArrow.FontName = downFontName;
                                        downArrow.FontFamily = downFont;
                                        downArrow.Foreground = downBrush;
                                        downArrow.SetXYValues(bar.BarIndex, bar.Low, bar.BarIndex, bar.Low);
                                        break;
                                    case 0:
                                        break;
                                }
                                break;
                        }


                    }
                    
                }
                
            }
            // Ends the Freeze started above and redraws once with all the additions.
            SCXPriceChart.StockChartX.Melt();
            SCXPriceChart.StockChartX.Update();
        }

        /// <summary>
        /// Undoes AddIndicator for one indicator using the same title formula. It removes the
        /// positional series, the markers painted under those names, every trendline series and the
        /// range-bound series, then re-splits the remaining lower panels.
        /// </summary>
        private void RemoveIndicator(TAIndicator indi)
        {
            var indiTitle = $"{indi.Type.ToString().Split('.').Last()} {String.Join(";", indi.Settings.Select(x => x.ToString().Split('.').Last()))}";
            var cnt = 0;
            // One pass per default value, giving title, title_1, title_2 and so on; value
            // positions beyond indi.Values are not visited.
            foreach (var val in indi.Values)
            {
                var seriesName = indiTitle;
                if (cnt > 0)
                {
                    seriesName = indiTitle + $"_{cnt}";
                }

                cnt++;
                SCXPriceChart.StockChartX.RemoveSeries(seriesName);

                // Markers from the diamond and arrow locations were painted with these names as
                // keys.
                SCXPriceChart.ClearAllObjectsByKey(seriesName);
            }

            // AddIndicator names trendline series by Id from every bar's values, so the Ids on
            // every bar are removed, not only those on the indicator's own values.
            foreach (var trendline in ActiveDataList.Data.SelectMany(x => x.Indicators.Values.Where(y => y.Type == indi.Type && y.Settings.SequenceEqual(indi.Settings))).SelectMany(x => x.Values.OfType<Trendline>()))
            {
                SCXPriceChart.StockChartX.RemoveSeries(indiTitle + "_" + trendline.Id);
            }

            // Only the range locations created the two bound series.
            switch (indi.PaintLocation)
            {
                case IndicatorLocations.BelowChartRange_0_100:
                case IndicatorLocations.BelowChartRange_neg100_100:

                    SCXPriceChart.StockChartX.RemoveSeries(indiTitle + "_absoluteTop");
                    SCXPriceChart.StockChartX.RemoveSeries(indiTitle + "_absoluteBot");

                    break;
            }
            
            // Remaining panels below the main one are given equal space again.
            var subPanels = SCXPriceChart.StockChartX.PanelsCollection.Where(x => x.Index > 0);
            if (subPanels.Any()) //if sub panel
            {
                SCXPriceChart.StockChartX.PanelsContainer.ResizePanels(
                    PanelsContainer.ResizeType.SplittersDistributeEqually, subPanels);
            }
        }
        
        /// <summary>
        /// Open trades get horizontal dash-dot lines, spanning bar 0 to the last bar, at the entry,
        /// stop and target prices. Target-hit, stop-hit and closed trades get one trend line from
        /// the entry bar to the exit bar. Long and short trades are drawn the same way.
        /// </summary>
        private void DrawTrade(ITrade trade)
        {
            if (trade.State == TradeStates.Open)
            {
                switch (trade.Side)
                {
                    case TradeSides.Long:
                        // Lime at ExecutionPrice; .Value needs the price set and throws on null.
                        var hline = SCXPriceChart.PaintObject(LineStudy.StudyTypeEnum.HLine, Brushes.Lime, 0, new object[] { false });
                        hline.SetXYValues(0, trade.ExecutionPrice.Value, ActiveDataSet.GetLastBar().BarIndex,
                            trade.ExecutionPrice.Value);
                        hline.StrokeType = LinePattern.DashDot;

                        // One OrangeRed line for each stop order at its ClosePrice.
                        if (trade.StopOrders.Any())
                        {
                            foreach (var so in trade.StopOrders)
                            {
                                var stophline = SCXPriceChart.PaintObject(LineStudy.StudyTypeEnum.HLine,
                                    Brushes.OrangeRed, 0, new object[] { false });
                                stophline.SetXYValues(0, so.ClosePrice.Value, ActiveDataSet.GetLastBar().BarIndex, so.ClosePrice.Value);
                                stophline.StrokeType = LinePattern.DashDot;
                            }
                        }

                        // One DarkGreen line for each target order at its ClosePrice.
                        if (trade.TargetOrders.Any())
                        {
                            foreach (var to in trade.TargetOrders)
                            {
                                var targethline = SCXPriceChart.PaintObject(LineStudy.StudyTypeEnum.HLine,
                                    Brushes.DarkGreen, 0, new object[] { false });
                                targethline.SetXYValues(0, to.ClosePrice.Value, ActiveDataSet.GetLastBar().BarIndex,
                                    to.ClosePrice.Value);
                                targethline.StrokeType = LinePattern.DashDot;
                            }
                        }

                        break;

                    // Drawn exactly as in the long branch: the same colors, prices and span.
                    case TradeSides.Short:
                        var SChline = SCXPriceChart.PaintObject(LineStudy.StudyTypeEnum.HLine, Brushes.Lime, 0, new object[] { false });
                        SChline.SetXYValues(0, trade.ExecutionPrice.Value, ActiveDataSet.GetLastBar().BarIndex,
                            trade.ExecutionPrice.Value);
                        SChline.StrokeType = LinePattern.DashDot;

                        if (trade.StopOrders.Any())
                        {
                            foreach (var so in trade.StopOrders)
                            {
                                var stophline = SCXPriceChart.PaintObject(LineStudy.StudyTypeEnum.HLine,
                                    Brushes.OrangeRed, 0, new object[] { false });
                                stophline.SetXYValues(0, so.ClosePrice.Value, ActiveDataSet.GetLastBar().BarIndex, so.ClosePrice.Value);
                                stophline.StrokeType = LinePattern.DashDot;
                            }
                        }

                        if (trade.TargetOrders.Any())
                        {
                            foreach (var to in trade.TargetOrders)
                            {
                                var targethline = SCXPriceChart.PaintObject(LineStudy.StudyTypeEnum.HLine,
                                    Brushes.DarkGreen, 0, new object[] { false });
                                targethline.SetXYValues(0, to.ClosePrice.Value, ActiveDataSet.GetLastBar().BarIndex,
                                    to.ClosePrice.Value);
                                targethline.StrokeType = LinePattern.DashDot;
                            }
                        }

                        break;
                }
            }

            // Finished trades are drawn as a line from entry to exit. States other than these and
            // Open draw nothing.
            if (trade.State == TradeStates.TargetHit || trade.State == TradeStates.StopHit ||
                trade.State == TradeStates.Closed)
            {
                switch (trade.Side)
                {
                    case TradeSides.Long:
                        // Bars are looked up by date in the shown list, so a trade whose entry or
                        // exit date has no bar on this timeframe is not drawn.
                        var A = ActiveDataSet.GetAnyBarByDate(trade.ExecutionDate, ActiveDataList);
                        var B = ActiveDataSet.GetAnyBarByDate(trade.CloseDate.Value, ActiveDataList);
                        if (A != null && B != null)
                        {
                            var color = Brushes.OrangeRed;
                            // A zero result counts as a win and is drawn Lime.
                            if (trade.ClosedPL >= 0)
                            {
                                color = Brushes.Lime;
                            }
                            var line = SCXPriceChart.PaintObject(LineStudy.StudyTypeEnum.TrendLine, color, 0, new object[] { false });
                            // From the entry bar at the execution price to the exit bar at the
                            // close price.
                            line.SetXYValues(A.BarIndex, trade.ExecutionPrice.Value, B.BarIndex, trade.ClosePrice.Value);
                            line.StrokeThickness = 2;
                        }

                        break;

                    case TradeSides.Short:
                        var C = ActiveDataSet.GetAnyBarByDate(trade.ExecutionDate, ActiveDataList);
                        var D = ActiveDataSet.GetAnyBarByDate(trade.CloseDate.Value, ActiveDataList);
                        if (C != null && D != null)
                        {
                            var color = Brushes.OrangeRed;
                            if (trade.ClosedPL >= 0)
                            {
                                color = Brushes.Lime;
                            }
                            var line = SCXPriceChart.PaintObject(LineStudy.StudyTypeEnum.TrendLine, color, 0, new object[] { false });
                            line.SetXYValues(C.BarIndex, trade.ExecutionPrice.Value, D.BarIndex, trade.ClosePrice.Value);
                            line.StrokeThickness = 2;
                        }
                        break;
                }
            }
        }

        #region controls

        /// <summary>
        /// The two cursor buttons toggle crosshairs; RenderChart checks the crosshair button after
        /// each render.
        /// </summary>
        private void RBCursorArrow_OnChecked(object sender, RoutedEventArgs e)
        {
            SCXPriceChart.StockChartX.CrossHairs = false;
        }

        private void RBCursorCrossHairs_OnChecked(object sender, RoutedEventArgs e)
        {
            SCXPriceChart.StockChartX.CrossHairs = true;
        }

        #endregion

        /// <summary>
        /// Each drawing button passes one study type to InitializePaintingObject; the text, up and
        /// down buttons also pass the argument shown.
        /// </summary>
        private void BtnVerticalLine_OnClick(object sender, RoutedEventArgs e)
        {
            SCXPriceChart.InitializePaintingObject(LineStudy.StudyTypeEnum.VLine);
        }

        private void BtnHorizontalLine_OnClick(object sender, RoutedEventArgs e)
        {
            SCXPriceChart.InitializePaintingObject(LineStudy.StudyTypeEnum.HLine);
        }

        private void BtnTrendLine_OnClick(object sender, RoutedEventArgs e)
        {
            SCXPriceChart.InitializePaintingObject(LineStudy.StudyTypeEnum.TrendLine);
        }

        private void BtnCircle_OnClick(object sender, RoutedEventArgs e)
        {
            SCXPriceChart.InitializePaintingObject(LineStudy.StudyTypeEnum.Circle);
        }

        private void BtnSquare_OnClick(object sender, RoutedEventArgs e)
        {
            SCXPriceChart.InitializePaintingObject(LineStudy.StudyTypeEnum.Rectangle);
        }

        private void BtnFibRetracement_OnClick(object sender, RoutedEventArgs e)
        {
            SCXPriceChart.InitializePaintingObject(LineStudy.StudyTypeEnum.FibRetr);
        }

        private void BtnText_OnClick(object sender, RoutedEventArgs e)
        {
            SCXPriceChart.InitializePaintingObject(LineStudy.StudyTypeEnum.StaticText, new object[] { "TODO: implement me" });
        }

        private void BtnUp_OnClick(object sender, RoutedEventArgs e)
        {
            // The glyph comes from a Wingdings character, so the font must be set along with the
            // args for the object to show it.
            string fontName = "Wingdings";
            FontFamily font = new FontFamily(fontName);
            var objs = new object[] { char.ToString((char)0xe9) };
            var obj = SCXPriceChart.InitializePaintingObject(LineStudy.StudyTypeEnum.StaticText, objs);
            var st = obj as StaticText;
            st.SetArgs(objs);
            st.FontName = fontName;
            st.FontFamily = font;
        }

        private void BtDown_OnClick(object sender, RoutedEventArgs e)
        {
            string fontName = "Wingdings";
            FontFamily font = new FontFamily(fontName);
            var objs = new object[] { char.ToString((char)0xea) };
            var obj = SCXPriceChart.InitializePaintingObject(LineStudy.StudyTypeEnum.StaticText, objs);
            var st = obj as StaticText;
            st.SetArgs(objs);
            st.FontName = fontName;
            st.FontFamily = font;
        }

        private void BtnClearDrawings_OnClick(object sender, RoutedEventArgs e)
        {
            SCXPriceChart.ClearAllObjects();
        }

        private void BtnZoomIn_OnClick(object sender, RoutedEventArgs e)
        {
            SCXPriceChart.ZoomIn();
        }
        
        private void BtnZoomOut_OnClick(object sender, RoutedEventArgs e)
        {
            SCXPriceChart.ZoomOut();
        }

        private void BtnResetZoom_OnClick(object sender, RoutedEventArgs e)
        {
            SCXPriceChart.ResetZoom();
        }

        /// <summary>
        /// Restores the placeholder text after the drop-down closes.
        /// </summary>
        private void CbxIndicators_OnDropDownClosed(object sender, EventArgs e)
        {
            CbxIndicators.Text = "Indicators";
        }

        /// <summary>
        /// Clearing the selection keeps a pick from sticking; the item checkboxes add and remove
        /// indicators.
        /// </summary>
        private void CbxIndicators_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            CbxIndicators.SelectedItem = null;
        }

        private void CkbIndicators_OnUnchecked(object sender, RoutedEventArgs e)
        {
            var ckb = sender as CheckBox;
            // IsChecked is false when unchecking, so this test only skips the indeterminate state.
            if (ckb.IsChecked != null)
            {
                // The Tag is bound to the item's Tag, which is always a TAIndicator in the lists
                // built by RenderChart.
                var indi = (TAIndicator)ckb.Tag;
                RemoveIndicator(indi);
            }
        }

        private void CkbIndicators_OnChecked(object sender, RoutedEventArgs e)
        {
            var ckb = sender as CheckBox;
            // Ticking an entry draws its indicator at once over the current list.
            if (ckb.IsChecked != null)
            {
                var indi = (TAIndicator)ckb.Tag;
                AddIndicator(indi);
            }
        }

        private void BtnRender_OnClick(object sender, RoutedEventArgs e)
        {
            // Without data there is nothing to draw.
            if (ActiveDataSet != null)
            {
                RenderChart();
            }
        }

        private void CbxPriceStyle_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Skipped until data is set, which also covers the event raised by the constructor.
            if (ActiveDataSet != null)
            {
                var val = (PriceStyleEnum)CbxPriceStyle.SelectedValue;
                switch (val)
                {
                    case PriceStyleEnum.Renko:
                        // Builds a new list from the current one, with 100 as the argument. Renko
                        // is not among the box's two entries.
                        ActiveDataList = ActiveDataList.ExtractRenko(100);
                        break;
                    case PriceStyleEnum.Candle:
                        // Candle reloads the timeframe's list, undoing any Renko list. Line keeps
                        // the current list as it is.
                        ActiveDataList = ActiveDataSet.DataLists.SingleOrDefault(x => x.Timeframe == Timeframe);
                        break;
                }

                // Renders first so the series exist. The style and parameter are then set inside
                // one Freeze/Melt pair and drawn by one Update.
                RenderChart();
                SCXPriceChart.StockChartX.Freeze();
                SCXPriceChart.StockChartX.PriceStyle = (PriceStyleEnum) CbxPriceStyle.SelectedValue;
                SCXPriceChart.StockChartX.SetPriceStyleParam(0, 100);
                SCXPriceChart.StockChartX.Melt();
                SCXPriceChart.StockChartX.Update();
            }
        }

        /// <summary>
        /// Opens the add-indicator card in the "RootDialog" host, handing it this control.
        /// </summary>
        private void BtnAddIndi_Click(object sender, RoutedEventArgs e)
        {
            var indiCard = new CardAddIndi(this);
            DialogHost.Show(indiCard, "RootDialog");
        }
    }
}
