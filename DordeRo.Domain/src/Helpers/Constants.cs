/*
 * Holds application-wide constants in nested static classes: folder and template paths under the
 * user's Documents folder, a market-open time, WPF colors, date-time format strings and indicator
 * series names. Static field initializers run in textual order, so each path that builds on
 * another must stay below the field it uses.
 */
using System;
using System.IO;
using System.Windows.Media;

namespace DordeRo.Domain.Helpers
{
    public class Constants
    {
        public Constants()
        {
        }

        public static class Paths
        {
            /// <summary>
            /// The internal setter means only code in this assembly can assign it; it stays null
            /// until something does.
            /// </summary>
            public static string LogFile { get; internal set; }
            /// <summary>
            /// Path.Combine with a single argument returns it unchanged, so this stays a relative
            /// path and is resolved against the current working directory when the file is opened.
            /// </summary>
            public static string SignalOutputTemplate = Path.Combine("Resources\\Templates\\signal_output_tpl.docx");
            public static string OptimizationReportTemplate = Path.Combine("Resources\\Templates\\optimization_report.docx");
            public static string BacktestReportTemplate = Path.Combine("Resources\\Templates\\backtest_report.docx");

            /// <summary>
            /// SpecialFolder.Personal is the same folder as MyDocuments, so on Windows this gives
            /// Documents\DordeRo.
            /// </summary>
            public static String ApplicationDocumentsPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "DordeRo");
            /// <summary>
            /// This builds the same folder as ApplicationDocumentsPath plus "Data", so
            /// DataCachingFolder resolves to Personal\DordeRo\Data\Cache.
            /// </summary>
            public static String ApplicationDocumentsDataFolderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "DordeRo\\Data");
            /// <summary>
            /// If this were moved above ApplicationDocumentsPath, that field would still be null
            /// here and Path.Combine would throw during type initialization.
            /// </summary>
            public static String SettingsFolder = Path.Combine(ApplicationDocumentsPath, "Settings");

            public static String CustomVendorsDir = Path.Combine(ApplicationDocumentsPath, "Code", "Vendors");
            public static String TempDir = Path.Combine(ApplicationDocumentsPath, "TemporaryFiles");
            public static String LogDir = Path.Combine(ApplicationDocumentsPath, "Log");
            /// <summary>
            /// The leading dot is included, so the extension is appended straight to a file name
            /// without adding a separator.
            /// </summary>
            public static String LogExtension = ".dslog";
            public static String DataCachingFolder = Path.Combine(ApplicationDocumentsDataFolderPath, "Cache");
        }

        public static class Settings
        {
            /// <summary>
            /// Only the time of day is meaningful here; the date part is a placeholder. Read
            /// TimeOfDay, which gives 13:30:00, rather than comparing the whole DateTime.
            /// </summary>
            public static DateTime MarketOpenTime = new DateTime(2019, 1, 1, 13, 30, 0);
        }

        public static class Colors
        {
            public static string StringChartBackgroundGrey = "#ebf0f6";
            /// <summary>
            /// ConvertFromString returns object, hence the cast; a malformed hex string would throw
            /// while the Colors class is being initialized. The string form is kept alongside for
            /// code that needs the text value.
            /// </summary>
            public static Color ChartBackgroundGrey = (Color)ColorConverter.ConvertFromString(StringChartBackgroundGrey);
        
            public static Color LightGreen = (Color)ColorConverter.ConvertFromString("#09bc8a");
            public static Color LightRed = (Color)ColorConverter.ConvertFromString("#bc1b09");
            public static Color LightGreyFontColor = (Color)ColorConverter.ConvertFromString("#999999");
		}
		
		public static class Formats
        {
			/// <summary>
			/// The quoted colons are literal, so the output is always 2019-01-01 13:30:00 whatever
			/// the culture's time separator is.
			/// </summary>
			public const string DefaultDateTimeFormat = "yyyy-MM-dd HH':'mm':'ss";
            /// <summary>
            /// Hyphens replace colons so the result can go in a file name, for example 2019-01-01
            /// 13-30-00.
            /// </summary>
            public const string LogDateTimeFormat = "yyyy-MM-dd HH'-'mm'-'ss";
            public const string DateOnly = "yyyy-MM-dd";
            public const string FullMonthTimeFormat = "MMM dd, yyyy HH:mm:ss";
            public const string MonthDayHourTimeFormatFile = "MM-dd HH-mm";
            public const string MonthDayHourTimeFormat = "MMM dd - HH:mm";
            /// <summary>
            /// MMM gives the culture's abbreviated month name, so an English culture produces
            /// Jan01_13_30.
            /// </summary>
            public const string FileDateFormat = "MMMdd_HH_mm";
            public const string LogFileDateFormat = "yyyy-MM-dd";

            /// <summary>
            /// This produces the same text as LogDateTimeFormat, for example 2019-01-01 13-30-00.
            /// </summary>
            public const string DefaultDateTimeFormatDB = "yyyy-MM-dd HH-mm-ss";
            /// <summary>
            /// The unquoted colons here are replaced by the culture's time separator, and fff adds
            /// milliseconds, as in 2019-01-01 13:30:00.250.
            /// </summary>
            public const string DefaultDateTimeFormatDBMilisecs = "yyyy-MM-dd HH:mm:ss.fff";
		}

        /// <summary>
        /// These are const, so their values are copied into any assembly that references them, and
        /// changing one means rebuilding those assemblies too.
        /// </summary>
        public static class TAIndicators
        {
            public const string LTForceTopSeries = "LT Force Top";
            public const string LTForceBotSeries = "LT Force Bot";
            public const string MASeries = "Moving Average";
            public const string OOCSeries = "Oscillator On Change";
            public const string EMASeries = "Exponential Moving Average";
            public const string NSeries = "N (Way of the Turtle)";
            public const string RSISeries = "Relative Strength Index";
            public const string StdDevSeries = "Standard Deviation";
            public const string StdDevSeriesCrossovers = "Standard Deviation Crossovers";
            public const string StdDevSeriesPer = "Standard Deviation Percentage";
            public const string PriceOscillatorSeries = "Price Oscillator";
            public const string StochasticOscillator = "Stochastic Oscillator";
            public const string ATRSeries = "Average True Range";
            public const string RPCSeries = "Relative Percent Change (RPC)";
            public const string TASRPCSeries = "TAS Relative Percent Change (RPC)";
            public const string TASBoxTrend = "TAS Box Trend";
            public const string NCS = "Nyson Candle Scanner (NCS)";

            public const string TASBoxesTopSeriesName = "TAS Box Top";
            public const string TASBoxesPoCSeriesName = "TAS Box Point of Control";
            public const string TASBoxesBotSeriesName = "TAS Box Bottom";
            public const string TASBreadthAboveSeriesName = "TAS MarketProfileBreadthWeighted Above";
            public const string TASBreadthInsideSeriesName = "TAS MarketProfileBreadthWeighted Inside";
            public const string TASBreadthBelowSeriesName = "TAS MarketProfileBreadthWeighted Below";
        }
	}
}
