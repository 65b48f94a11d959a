// Stand-in for the M4 StockChartX charting control (not served here): the members DordeRo calls, no rendering. It
// keeps the series, panels and line studies the callers add, so lookups, record counts and removals behave; drawing,
// zooming and image export do nothing. LicenseKey is only a property.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media;
using M4.StockChartX.LineStudies;

namespace M4.StockChartX
{
    /// <summary>
    /// Keeps series, panels and line studies in plain lists and draws nothing. The panelIndex,
    /// position, stroke and args arguments are accepted and dropped, so no series or study records
    /// the panel, colour or coordinates that the StockChartX control uses to place and draw it.
    /// </summary>
    public class StockChartX : UserControl
    {
        private readonly List<Series> series = new List<Series>();
        private readonly List<ChartPanel> panels = new List<ChartPanel>();
        private readonly List<LineStudy> lineStudies = new List<LineStudy>();

        public StockChartX()
        {
            Loaded += (sender, e) => ChartLoaded?.Invoke(this, EventArgs.Empty);
        }

        public event EventHandler ChartLoaded;

        public string LicenseKey { get; set; }
        public string Symbol { get; set; }
        public ChartTypeEnum ChartType { get; set; }

        public Brush InfoPanelLabelsBackground { get; set; }
        public Brush InfoPanelLabelsForeground { get; set; }
        public Brush InfoPanelValuesBackground { get; set; }
        public Brush CrossHairsStroke { get; set; }
        public Brush FontForeground { get; set; }
        public Brush GridStroke { get; set; }
        public Brush CalendarBackground { get; set; }
        public Color UpColor { get; set; }
        public Color DownColor { get; set; }
        public Color CandleUpOutlineColor { get; set; }
        public Color CandleDownOutlineColor { get; set; }
        public ChartScrollerProperties ChartScrollerProperties { get; } = new ChartScrollerProperties();

        public double VolumeDivisor { get; set; }
        public int FirstVisibleRecord { get; set; }
        public int LastVisibleRecord { get; set; }
        public int MaxVisibleRecords { get; set; }
        public DoubleCollection VerticalGridLinePattern { get; set; }
        public DoubleCollection HorizontalGridLinePattern { get; set; }
        public bool RealTimeXLabels { get; set; }
        public bool DisableZoomArea { get; set; }
        public bool ThreeDStyle { get; set; }
        public bool ShowSeconds { get; set; }
        public bool CrossHairs { get; set; }
        public bool ShowAnimations { get; set; }
        public bool IsChartScrollerVisible { get; set; }
        public PriceStyleEnum PriceStyle { get; set; }
        public CalendarVersionType CalendarVersion { get; set; }
        public InfoPanelPositionEnum InfoPanelPosition { get; set; }
        public ScalingTypeEnum ScalingType { get; set; }

        /// <summary>
        /// The number of records of the longest series.
        /// </summary>
        public int RecordCount => series.Count == 0 ? 0 : series.Max(s => s.Values.Count);

        public IEnumerable<Series> SeriesCollection => series;
        public IEnumerable<ChartPanel> PanelsCollection => panels;
        public IEnumerable LineStudiesCollection => lineStudies;
        public PanelsContainer PanelsContainer { get; } = new PanelsContainer();

        public void Update()
        {
        }

        public void Freeze()
        {
        }

        public void Melt()
        {
        }

        /// <summary>
        /// Removes every series, panel and line study.
        /// </summary>
        public void ClearAll()
        {
            series.Clear();
            panels.Clear();
            lineStudies.Clear();
        }

        public ChartPanel AddChartPanel()
        {
            return AddChartPanel(ChartPanel.PositionType.Last);
        }

        /// <summary>
        /// Panels are numbered in the order they are added; the first is the main panel (0).
        /// </summary>
        public ChartPanel AddChartPanel(ChartPanel.PositionType position)
        {
            var panel = new ChartPanel { Index = panels.Count };
            panels.Add(panel);
            return panel;
        }

        /// <summary>
        /// Adds the four price series "{name}.open", ".high", ".low" and ".close".
        /// </summary>
        public void AddOHLCSeries(string name, int panelIndex)
        {
            foreach (var field in new[] { ".open", ".high", ".low", ".close" })
            {
                AddSeries(name + field, panelIndex);
            }
        }

        public Series AddLineSeries(string name, int panelIndex, SeriesTypeOHLC ohlcType)
        {
            var added = AddSeries(name, panelIndex);
            added.OHLCType = ohlcType;
            return added;
        }

        public Series AddSeries(string name, int panelIndex)
        {
            var added = new Series { Name = name };
            series.Add(added);
            return added;
        }

        /// <summary>
        /// Null when no series has this name.
        /// </summary>
        public Series GetSeriesByName(string name)
        {
            return series.FirstOrDefault(s => s.Name == name);
        }

        public void RemoveSeries(string name)
        {
            series.RemoveAll(s => s.Name == name);
        }

        public void AppendOHLCValues(string name, DateTime date, double open, double high, double low, double close)
        {
            AppendValue(name + ".open", date, open);
            AppendValue(name + ".high", date, high);
            AppendValue(name + ".low", date, low);
            AppendValue(name + ".close", date, close);
        }

        /// <summary>
        /// Appends one record to the named series; a name no series has is ignored.
        /// </summary>
        public void AppendValue(string name, DateTime date, double? value)
        {
            GetSeriesByName(name)?.Values.Add(value);
        }

        /// <summary>
        /// Overwrites one record of the named series; a missing series or record is ignored.
        /// </summary>
        public void EditValueByRecord(string name, int record, double value)
        {
            var edited = GetSeriesByName(name);
            if (edited != null && record >= 0 && record < edited.Values.Count)
            {
                edited.Values[record] = value;
            }
        }

        public void SetPriceStyleParam(int index, double value)
        {
        }

        public LineStudy AddLineStudy(LineStudy.StudyTypeEnum studyType, string key, Brush stroke, object[] args)
        {
            return CreateLineStudy(studyType, key, stroke, 0, args);
        }

        public LineStudy CreateLineStudy(LineStudy.StudyTypeEnum studyType, string key, Brush stroke, int panelIndex, object[] args)
        {
            var study = studyType == LineStudy.StudyTypeEnum.StaticText ? new StaticText() : new LineStudy();
            study.Key = key;
            lineStudies.Add(study);
            return study;
        }

        public void RemoveObject(LineStudy study)
        {
            lineStudies.Remove(study);
        }

        public void ZoomIn(int records)
        {
        }

        public void ZoomOut(int records)
        {
        }

        public void SaveAsImage(string path)
        {
        }
    }

    public class ChartScrollerProperties
    {
        public Brush ThumbBackground { get; set; }
        public Brush HandleBackground { get; set; }
        public Brush HandleStroke { get; set; }
        public Brush Background { get; set; }
        public Brush ThumbStroke { get; set; }
        public Brush TrendBackground { get; set; }
        public Brush TrendStroke { get; set; }
    }

    public class ChartPanel
    {
        public enum PositionType
        {
            Last,
            AfterMainPanel
        }

        public int Index { get; set; }
        public int YAxisScalePrecision { get; set; }
        public Brush Background { get; set; }
        public Brush YAxesBackground { get; set; }
        public Brush TitleBarBackground { get; set; }
    }

    public class Series
    {
        internal string Name { get; set; }
        internal List<double?> Values { get; } = new List<double?>();
        public Color StrokeColor { get; set; }
        public double StrokeThickness { get; set; }
        public SeriesTypeOHLC OHLCType { get; set; }
        public SeriesTypeEnum SeriesType { get; set; }
        public LinePattern StrokePattern { get; set; }
    }

    public class PanelsContainer
    {
        public enum ResizeType
        {
            SplittersDistributeEqually
        }

        public void ResizePanels(ResizeType resizeType, IEnumerable<ChartPanel> panels)
        {
        }
    }

    public enum ChartTypeEnum
    {
        Adjustable
    }

    public enum SeriesTypeOHLC
    {
        Unknown,
        Close
    }

    public enum SeriesTypeEnum
    {
        Dot
    }

    public enum PriceStyleEnum
    {
        psStandard,
        Candle,
        Line,
        Renko
    }

    public enum CalendarVersionType
    {
        V2,
        Gregorian
    }

    public enum InfoPanelPositionEnum
    {
        DockRight
    }

    public enum ScalingTypeEnum
    {
        LogPrice
    }

    /// <summary>
    /// The stroke patterns under the names DordeRo's charts use.
    /// </summary>
    public enum LinePattern
    {
        Dash,
        Dashed,
        DashDot,
        Dot,
        Dots
    }
}
