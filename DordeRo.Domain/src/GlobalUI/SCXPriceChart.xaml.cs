/*
 * Wraps a StockChartX control to show one price or value series at a time, with styling, drawn
 * objects and zoom helpers. The constructor sets the chart type and hooks the load event, which
 * applies fixed dark colours to the scroller and info panel. Initialize stores the log, sets grid
 * options and applies a default PriceChartSettings through SetChartSettings, which also stores it
 * for later use. Each AddNew method clears the chart, builds one panel and series inside a
 * Freeze/Melt pair and sets the visible record range. The painting methods add line studies, and
 * the clearing methods remove them, either all at once or by key.
 */
using DordeRo.Domain.Helpers;
using System.Windows.Controls;
using System.Windows.Media;
using M4.StockChartX;
using M4.StockChartX.LineStudies;
using System.Collections.Generic;
using System.Linq;
using DordeRo.Domain.Data;
using System;
using M4.Common;
using M4.Common.Classes;

namespace DordeRo.Domain.GlobalUI
{
    /// <summary>
    /// Interaction logic for SCXPriceChart.xaml
    /// </summary>
    public partial class SCXPriceChart : UserControl
    {
        /// <summary>
        /// Used by SetChartSettings to report styling errors, so Initialize has to set it before
        /// any settings are applied.
        /// </summary>
        public LogMessenger Log { get; set; }
        /// <summary>
        /// Holds the panel created by the most recent AddNew method; each call replaces it.
        /// </summary>
        public ChartPanel ActiveChart { get; set; }
        /// <summary>
        /// Source of the line colour for line series and painting objects; Initialize and
        /// AddNewLineSeries both make sure it is set.
        /// </summary>
        public PriceChartSettings ChartSettings { get; set; }

        public SCXPriceChart()
        {
            this.InitializeComponent();
            this.StockChartX.LicenseKey = "YOUR_STOCKCHARTX_LICENSE_KEY";
            this.StockChartX.ChartType = ChartTypeEnum.Adjustable;
            this.StockChartX.ChartLoaded += StockChartXOnChartLoaded;
        }

        /// <summary>
        /// SetChartSettings assigns the same scroller and info panel properties, so whichever of
        /// the two runs last decides these colours.
        /// </summary>
        private void StockChartXOnChartLoaded(object sender, EventArgs eventArgs)
        {
            StockChartX.InfoPanelLabelsBackground = new SolidColorBrush(Color.FromRgb(53, 53, 53));
            StockChartX.InfoPanelLabelsForeground = Brushes.WhiteSmoke;
            StockChartX.InfoPanelValuesBackground = new SolidColorBrush(Color.FromRgb(83, 83, 83));

            StockChartX.ChartScrollerProperties.ThumbBackground = Brushes.Black;
            StockChartX.ChartScrollerProperties.HandleBackground = new SolidColorBrush(Color.FromRgb(120, 120, 120));
            StockChartX.ChartScrollerProperties.HandleStroke = new SolidColorBrush(Color.FromRgb(120, 120, 120));
            StockChartX.ChartScrollerProperties.Background = new SolidColorBrush(Color.FromRgb(90, 90, 90));
            StockChartX.ChartScrollerProperties.ThumbStroke = Brushes.Black;
            StockChartX.ChartScrollerProperties.TrendBackground = new SolidColorBrush(Color.FromRgb(53, 53, 53));
            StockChartX.ChartScrollerProperties.TrendStroke = new SolidColorBrush(Color.FromRgb(33, 33, 33));
        }

        public void Initialize(LogMessenger log)
        {
            this.Log = log;
            StockChartX.VolumeDivisor = 1;
            // These grid patterns are replaced by the { 10, 0 } patterns that SetChartSettings
            // applies a few lines later.
            StockChartX.VerticalGridLinePattern = new DoubleCollection() { 10, 10 };
            StockChartX.HorizontalGridLinePattern = new DoubleCollection() { 10, 10 };
            StockChartX.RealTimeXLabels = true;
            StockChartX.DisableZoomArea = false;
            StockChartX.ThreeDStyle = false;

            SetChartSettings(new PriceChartSettings());

            StockChartX.Update();
        }

        public void AddNewOHLCSeries(string seriesName, List<Bar> data, int decimals)
        {
            // Shows the last 200 bars and allows up to 600: for 1000 bars the view is records 800
            // to 1000; for 150 bars the start is clamped to 0.
            var firstVisibleRecord = data.Count() - 200;
            var lastVisibleRecord = data.Count();
            var maxVisibleRecords = 600;

            if (firstVisibleRecord < 0)
            {
                firstVisibleRecord = 0;
            }
            AddNewOHLCSeries(seriesName, data, firstVisibleRecord, lastVisibleRecord, maxVisibleRecords, decimals);
        }

        public void AddNewOHLCSeries(string seriesName, List<Bar> data, int firstVisibleRecord, int lastVisibleRecord, int maxVisibleRecords, int decimals)
        {
            // Freeze stops the chart redrawing while every bar is appended; Melt and Update then
            // draw once. ClearAll removes the previous series, so the chart only holds this one.
            StockChartX.Freeze();
            StockChartX.ClearAll();
            StockChartX.Symbol = seriesName;
            ActiveChart = this.StockChartX.AddChartPanel();
            // The series goes on panel 0, the panel just added as the first panel after ClearAll.
            this.StockChartX.AddOHLCSeries(seriesName, 0);

            foreach (var val in data)
            {
                StockChartX.AppendOHLCValues(seriesName, val.BarTime, val.Open, val.High, val.Low, val.Close);
            }
            
            // Applied after the data is loaded, so the y-axis labels use the instrument's number
            // of decimals.
            ActiveChart.YAxisScalePrecision = decimals;
            StockChartX.FirstVisibleRecord = firstVisibleRecord;
            StockChartX.LastVisibleRecord = lastVisibleRecord;
            StockChartX.MaxVisibleRecords = maxVisibleRecords;

            StockChartX.Melt();
            StockChartX.Update();
            StockChartX.ShowSeconds = false;
        }

        public void AddNewLineSeries(string seriesName, List<LineChartEntry> data)
        {
            // Makes every record visible: for 50 entries the range is 0 to 50, and the maximum is
            // also 50.
            AddNewLineSeries(seriesName, data, 0, data.Count, data.Count);
        }

        public void AddNewLineSeries(string seriesName, List<LineChartEntry> data, int firstVisibleRecord, int lastVisibleRecord, int maxVisibleRecords)
        {
            // Covers a call made before Initialize, because LineColor is read below.
            if (ChartSettings == null)
            {
                ChartSettings = new PriceChartSettings();
            }
            StockChartX.Freeze();
            StockChartX.ClearAll();
            StockChartX.Symbol = seriesName;
            ActiveChart = this.StockChartX.AddChartPanel();
            Series line = this.StockChartX.AddLineSeries(seriesName, 0, SeriesTypeOHLC.Unknown);

            line.StrokeColor = ChartSettings.LineColor;
            line.StrokeThickness = 2;

            foreach (var val in data)
            {
                // Values are appended by series name, so they go to the line series added above.
                StockChartX.AppendValue(seriesName, val.Date, val.Value);
            }

            StockChartX.FirstVisibleRecord = firstVisibleRecord;
            StockChartX.LastVisibleRecord = lastVisibleRecord;
            StockChartX.MaxVisibleRecords = maxVisibleRecords;

            StockChartX.Melt();
            StockChartX.Update();
            StockChartX.CrossHairs = true;
            StockChartX.ShowAnimations = true;
            StockChartX.ShowSeconds = false;
        }

        /// <summary>
        /// Stores the settings first, so later readers of ChartSettings see them even if applying a
        /// colour fails part way through. Any failure is logged, and Update still runs.
        /// </summary>
        private void SetChartSettings(PriceChartSettings settings)
        {
            try
            {
                ChartSettings = settings;
                StockChartX.CrossHairsStroke = new SolidColorBrush(settings.Crosshairs);
                StockChartX.UpColor = settings.BullColor;
                StockChartX.DownColor = settings.BearColor;
                StockChartX.Background = new SolidColorBrush(settings.BackgroundColor);
                StockChartX.CandleUpOutlineColor = settings.BarUpColor;
                StockChartX.FontForeground = new SolidColorBrush(settings.ForeColor);
                StockChartX.GridStroke = new SolidColorBrush(settings.GridColor);
                StockChartX.CandleDownOutlineColor = settings.BarDownColor;
                StockChartX.CalendarBackground = new SolidColorBrush(settings.BackgroundColor);
                StockChartX.PriceStyle = PriceStyleEnum.psStandard;
                StockChartX.CalendarVersion = CalendarVersionType.V2;
                StockChartX.VerticalGridLinePattern = new DoubleCollection() { 10, 0 };
                StockChartX.HorizontalGridLinePattern = new DoubleCollection() { 10, 0 };
                StockChartX.InfoPanelLabelsForeground = new SolidColorBrush(settings.ForeColor);
                StockChartX.InfoPanelValuesBackground = new SolidColorBrush(settings.InfoPanelBackground);
                StockChartX.InfoPanelPosition = InfoPanelPositionEnum.DockRight;

                StockChartX.ChartScrollerProperties.ThumbBackground = new SolidColorBrush(settings.ScrollerAreaActiveBackground);
                StockChartX.ChartScrollerProperties.HandleBackground = new SolidColorBrush(settings.ScrollerBackground);
                StockChartX.ChartScrollerProperties.HandleStroke = new SolidColorBrush(settings.ScrollerBackground);
                StockChartX.ChartScrollerProperties.Background = new SolidColorBrush(settings.ScrollerBackground);
                StockChartX.ChartScrollerProperties.ThumbStroke = new SolidColorBrush(settings.ScrollerAreaActiveBackground);
                StockChartX.ChartScrollerProperties.TrendBackground = new SolidColorBrush(settings.ScrollerAreaBackground);
                StockChartX.ChartScrollerProperties.TrendStroke = new SolidColorBrush(settings.ScrollerAreaBackground);
                // Only the first series whose OHLC type is Close is recoloured; when there is
                // none, the step is skipped.
                var series = StockChartX.SeriesCollection.FirstOrDefault(s => s.OHLCType == SeriesTypeOHLC.Close);
                if (series != null)
                {
                    series.StrokeColor = settings.LineColor;
                }

                // Picks a title bar colour that contrasts with the background: brightness above
                // 0.5 gives black, otherwise white.
                var tbColor = GlobalHelper.Brightness(settings.BackgroundColor.R, settings.BackgroundColor.G, settings.BackgroundColor.B) > 0.5 ? Colors.Black : Colors.White;
                foreach (ChartPanel panel in StockChartX.PanelsCollection)
                {
                    panel.Background = new SolidColorBrush(settings.BackgroundColor);
                    panel.YAxesBackground = new SolidColorBrush(settings.YAxisBackgroundColor);

                    // Only panels other than panel 0 get the title bar colour.
                    if(panel.Index != 0)
                    {
                        panel.TitleBarBackground = new SolidColorBrush(tbColor);
                    }
                }

                // A failure here is caught on its own, so it is not logged as a failed style.
                try
                {
                    StockChartX.InfoPanelLabelsBackground = new SolidColorBrush(settings.InfoPanelBackground);
                } catch (Exception)
                {
                    // nah mate do nothing lol
                }
            } catch (Exception e)
            {
                Log.AppendError("Failed to apply chart style: " + e.ToString());
            }
            
            
            StockChartX.Update();
            
        }

        /// <summary>
        /// Creates the study in the current line colour with an empty key, so ClearAllObjectsByKey
        /// can only reach it with an empty key. ChartSettings must already be set.
        /// </summary>
        public LineStudy InitializePaintingObject(LineStudy.StudyTypeEnum studyType)
        {
            return StockChartX.AddLineStudy(studyType, "", new SolidColorBrush(ChartSettings.LineColor), new object[0]);
        }

        public LineStudy InitializePaintingObject(LineStudy.StudyTypeEnum studyType, object[] args)
        {
            return StockChartX.AddLineStudy(studyType, "", new SolidColorBrush(ChartSettings.LineColor), args);
        }

        /// <summary>
        /// The caller picks the colour and target panel. This overload passes an empty key.
        /// </summary>
        public LineStudy PaintObject(LineStudy.StudyTypeEnum studyType, SolidColorBrush color, int panelIndex, object[] args)
        {
            return StockChartX.CreateLineStudy(studyType, "", color, panelIndex, args);
        }

        /// <summary>
        /// The key tags the study, so ClearAllObjectsByKey can later remove this group.
        /// </summary>
        public LineStudy PaintObject(LineStudy.StudyTypeEnum studyType, string key, SolidColorBrush color, int panelIndex, object[] args)
        {
            return StockChartX.CreateLineStudy(studyType, key, color, panelIndex, args);
        }

        public void ClearAllObjects()
        {
            // Collects the studies first and removes them afterwards, so the collection is not
            // changed while it is being enumerated.
            var removeStudies = new List<LineStudy>();
            foreach (LineStudy s in this.StockChartX.LineStudiesCollection)
            {
                removeStudies.Add(s);
            }
            foreach (var s in removeStudies)
            {
                this.StockChartX.RemoveObject(s);
            }
        }

        public void ClearAllObjectsByKey(string key)
        {
            var removeStudies = new List<LineStudy>();
            foreach (LineStudy s in this.StockChartX.LineStudiesCollection)
            {
                // Uses exact, case-sensitive string equality on the key.
                if (s.Key == key)
                {
                    removeStudies.Add(s);
                }
            }
            foreach (var s in removeStudies)
            {
                this.StockChartX.RemoveObject(s);
            }
        }

        public void ZoomIn()
        {
            this.StockChartX.ZoomIn(30);
        }

        public void ZoomOut()
        {
            this.StockChartX.ZoomOut(30);
        }

        public void ResetZoom()
        {
            // Shows the last 100 records: with 350 records the view is 250 to 350; with 80 it is 0
            // to 80.
            if(this.StockChartX.RecordCount > 100)
            {
                this.StockChartX.FirstVisibleRecord = this.StockChartX.RecordCount - 100;
            } else
            {
                this.StockChartX.FirstVisibleRecord = 0;
            }
            this.StockChartX.LastVisibleRecord = this.StockChartX.RecordCount;
        }
    }
}
