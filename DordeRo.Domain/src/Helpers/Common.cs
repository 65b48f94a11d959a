using AmCharts.Windows.Column;
using DordeRo.Domain.Analysis.BacktestAnalysisIndicators;
using DordeRo.Domain.Data;
using DordeRo.Domain.Enums;
using M4.Common.Classes;
using Newtonsoft.Json.Linq;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows.Controls;
using System.Windows.Media;

namespace DordeRo.Domain.Helpers
{
    /// <summary>
    /// Shared helpers: parsing, bar look-ups, dates and bar counts, JSON reading, assembly
    /// loading, dialogs, lists for the UI and chart conversions.
    /// </summary>
    public static class Common
    {
        #region Parsing

        /// <summary>
        /// Invariant culture ('.' as decimal point, no thousands separators); null when the text
        /// does not parse.
        /// </summary>
        public static double? TryParseDoubleNullable(string text)
        {
            if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out double result))
            {
                return result;
            }
            return null;
        }

        public static long? TryParseLongNullable(string text)
        {
            if (long.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out long result))
            {
                return result;
            }
            return null;
        }

        /// <summary>
        /// Invariant culture, so ISO dates such as "2020-01-31 14:05:00" parse everywhere; null
        /// when the text does not parse.
        /// </summary>
        public static DateTime? TryParseDateNullable(string text)
        {
            if (DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime result))
            {
                return result;
            }
            return null;
        }

        /// <summary>
        /// Reads true/false, 1/0 and yes/no, in any case; null for anything else.
        /// </summary>
        public static bool? ParseBool(string text)
        {
            switch (text?.Trim().ToLowerInvariant())
            {
                case "true":
                case "1":
                case "yes":
                    return true;
                case "false":
                case "0":
                case "no":
                    return false;
                default:
                    return null;
            }
        }

        /// <summary>
        /// A number made from a text (the sum of its character codes), e.g. to offset request ids
        /// by symbol.
        /// </summary>
        public static int StringToNumber(string text)
        {
            return text.Sum(c => (int)c);
        }

        /// <summary>
        /// Keeps letters, digits, '.' and '_'.
        /// </summary>
        public static string RemoveSpecialCharacters(string text)
        {
            return Regex.Replace(text, "[^a-zA-Z0-9_.]+", string.Empty);
        }

        /// <summary>
        /// A boxed enum value is copied to a new box of the same enum type; other values are
        /// returned as they are.
        /// </summary>
        public static object CloneEnum(object value)
        {
            if (value is Enum)
            {
                return Enum.ToObject(value.GetType(), value);
            }
            return value;
        }

        #endregion

        #region Numbers

        public static double RoundDown(double value, int decimals)
        {
            double factor = Math.Pow(10, decimals);
            return Math.Floor(value * factor) / factor;
        }

        /// <summary>
        /// The number of decimals a price is written with (1.2340 gives 3), at least min.
        /// </summary>
        public static int GetDecimals(double value, int min = 0)
        {
            return GetDecimals((decimal)value, min);
        }

        public static int GetDecimals(decimal value, int min)
        {
            string text = value.ToString(CultureInfo.InvariantCulture);
            int point = text.IndexOf('.');
            int decimals = point < 0 ? 0 : text.TrimEnd('0').Length - point - 1;
            return Math.Max(decimals, min);
        }

        /// <summary>
        /// The smallest step of the price's last decimal: 1.2345 gives 0.0001, 100 gives 1.
        /// </summary>
        public static decimal GetPip(double value)
        {
            return new decimal(1, 0, 0, false, (byte)GetDecimals(value));
        }

        #endregion

        #region Bars

        /// <summary>
        /// Null when the index is outside the list.
        /// </summary>
        public static OHLCEntry GetBarAtIndex(OHLCDataList data, int index)
        {
            if (index >= 0 && index < data.Data.Count)
            {
                return data.Data[index];
            }
            return null;
        }

        /// <summary>
        /// The bar of the same minute (seconds ignored); null when there is none, or two.
        /// </summary>
        public static OHLCEntry GetExactBarByDate(DateTime date, OHLCDataList data)
        {
            try
            {
                date = new DateTime(date.Year, date.Month, date.Day, date.Hour, date.Minute, 0, 0);
                return data.Data.SingleOrDefault(x => new DateTime(x.Date.Year, x.Date.Month, x.Date.Day, x.Date.Hour, x.Date.Minute, 0, 0) == date);
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// The bar of the same minute, else the first later bar in list order; null when neither
        /// exists.
        /// </summary>
        public static OHLCEntry GetAnyBarByDate(DateTime date, OHLCDataList data)
        {
            OHLCEntry bar = GetExactBarByDate(date, data);
            if (bar == null)
            {
                date = new DateTime(date.Year, date.Month, date.Day, date.Hour, date.Minute, 0, 0);
                bar = data.Data.FirstOrDefault(x => new DateTime(x.Date.Year, x.Date.Month, x.Date.Day, x.Date.Hour, x.Date.Minute, 0, 0) > date);
            }
            return bar;
        }

        #endregion

        #region Dates

        /// <summary>
        /// Length of one bar; a month counts 30 days and a year 365.
        /// </summary>
        private static TimeSpan GetBarLength(Timeframes timeframe)
        {
            switch (timeframe)
            {
                case Timeframes.m1: return TimeSpan.FromMinutes(1);
                case Timeframes.m5: return TimeSpan.FromMinutes(5);
                case Timeframes.m15: return TimeSpan.FromMinutes(15);
                case Timeframes.m30: return TimeSpan.FromMinutes(30);
                case Timeframes.h1: return TimeSpan.FromHours(1);
                case Timeframes.h4: return TimeSpan.FromHours(4);
                case Timeframes.D: return TimeSpan.FromDays(1);
                case Timeframes.W: return TimeSpan.FromDays(7);
                case Timeframes.M: return TimeSpan.FromDays(30);
                case Timeframes.Y: return TimeSpan.FromDays(365);
                default: throw new ArgumentException("No bar length for timeframe " + timeframe);
            }
        }

        /// <summary>
        /// The date the given number of bars before to.
        /// </summary>
        public static DateTime GetStartDateFromBarCount(Timeframes timeframe, int barCount, DateTime to)
        {
            return to - TimeSpan.FromTicks(GetBarLength(timeframe).Ticks * barCount);
        }

        /// <summary>
        /// How many bars fit between the dates, with the fraction of a bar.
        /// </summary>
        public static double GetBarCountBetweenDates(Timeframes timeframe, DateTime from, DateTime to)
        {
            return (double)(to - from).Ticks / GetBarLength(timeframe).Ticks;
        }

        /// <summary>
        /// Every day from the first date's day to the last date's day, both included.
        /// </summary>
        public static IEnumerable<DateTime> GetDaysBetween(DateTime from, DateTime to)
        {
            for (DateTime day = from.Date; day <= to.Date; day = day.AddDays(1))
            {
                yield return day;
            }
        }

        /// <summary>
        /// Years between the dates, counting 365.25 days a year.
        /// </summary>
        public static double YearDifferenceWithFraction(DateTime from, DateTime to)
        {
            return (to - from).TotalDays / 365.25;
        }

        /// <summary>
        /// E.g. "12d 5h 3m".
        /// </summary>
        public static string TimespanToString(TimeSpan span)
        {
            return $"{(int)span.TotalDays}d {span.Hours}h {span.Minutes}m";
        }

        #endregion

        #region JSON

        /// <summary>
        /// The key's value when token is an object that has the key, else null.
        /// </summary>
        public static JToken JSONSafeJToken(JToken token, string key)
        {
            return (token as JObject)?[key];
        }

        public static string JSONSafeString(JToken token, string key)
        {
            return JSONSafeJToken(token, key)?.ToString();
        }

        public static int? JSONSafeInt(JToken token, string key)
        {
            return (int?)JSONSafeJToken(token, key);
        }

        #endregion

        #region Environment

        /// <summary>
        /// Whether any network connection is up; asks no outside server.
        /// </summary>
        public static bool CheckForInternetConnection()
        {
            return NetworkInterface.GetIsNetworkAvailable();
        }

        /// <summary>
        /// The first IPv4 address of this machine; empty when it has none.
        /// </summary>
        public static string GetLocalIPAddress()
        {
            return Dns.GetHostEntry(Dns.GetHostName()).AddressList
                .FirstOrDefault(x => x.AddressFamily == AddressFamily.InterNetwork)?.ToString() ?? string.Empty;
        }

        /// <summary>
        /// The program's version, e.g. "v.1.0.0.0".
        /// </summary>
        public static string GetVersion()
        {
            return "v." + Assembly.GetEntryAssembly().GetName().Version.ToString(4);
        }

        /// <summary>
        /// Loads the file's bytes, so the file stays free to be replaced or deleted.
        /// </summary>
        public static Assembly LoadAssembly(string path)
        {
            return Assembly.Load(File.ReadAllBytes(path));
        }

        /// <summary>
        /// The concrete types of the assembly that derive from or implement baseType. Types that
        /// fail to load are left out; their errors go to the log when one is given.
        /// </summary>
        public static IEnumerable<Type> FindTypeInAssembly(Assembly assembly, Type baseType, LogMessenger log = null)
        {
            Type[] types;
            try
            {
                types = assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                foreach (Exception loaderException in e.LoaderExceptions)
                {
                    log?.AppendError(loaderException.Message);
                }
                types = e.Types.Where(x => x != null).ToArray();
            }

            return types.Where(x => baseType.IsAssignableFrom(x) && !x.IsAbstract && !x.IsInterface).ToList();
        }

        #endregion

        #region Dialogs

        /// <summary>
        /// The chosen file's path; empty when cancelled. initialPath, a file or folder, sets the
        /// folder the dialog opens in.
        /// </summary>
        public static string OpenFileSelectorDlg(string filter = null, string defaultExt = null, string initialPath = null)
        {
            var dlg = new Microsoft.Win32.OpenFileDialog();
            if (filter != null)
            {
                dlg.Filter = filter;
            }
            if (defaultExt != null)
            {
                dlg.DefaultExt = defaultExt;
            }
            if (!string.IsNullOrEmpty(initialPath))
            {
                dlg.InitialDirectory = Directory.Exists(initialPath) ? initialPath : Path.GetDirectoryName(initialPath);
            }
            return dlg.ShowDialog() == true ? dlg.FileName : string.Empty;
        }

        /// <summary>
        /// The chosen folder; empty when cancelled.
        /// </summary>
        public static string OpenFolderSelectorDlg()
        {
            using (var dlg = new System.Windows.Forms.FolderBrowserDialog())
            {
                return dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK ? dlg.SelectedPath : string.Empty;
            }
        }

        #endregion

        #region Lists for the UI

        /// <summary>
        /// Timeframes offered for live data and data sets.
        /// </summary>
        public static IEnumerable GetSupportedTimeframesList()
        {
            return new List<Timeframes> { Timeframes.m1, Timeframes.m5, Timeframes.m15, Timeframes.m30, Timeframes.h1, Timeframes.h4, Timeframes.D, Timeframes.W };
        }

        /// <summary>
        /// Timeframes a backtest can run on.
        /// </summary>
        public static IEnumerable GetSupportedBacktestingTimeframesList()
        {
            return GetSupportedTimeframesList();
        }

        public static IEnumerable GetCurrenciesList()
        {
            return Enum.GetValues(typeof(Currencies));
        }

        public static IEnumerable GetSupportedP2PLoanPlatforms()
        {
            return Enum.GetValues(typeof(P2PLoanPlatform));
        }

        /// <summary>
        /// UTC-12 to UTC+14, one item per hour, with the offset in hours as a boxed int in Tag;
        /// index 12 is UTC.
        /// </summary>
        public static List<ComboBoxItem> GetTimezonesCbxItems()
        {
            var items = new List<ComboBoxItem>();
            for (int offset = -12; offset <= 14; offset++)
            {
                items.Add(new ComboBoxItem { Content = $"UTC{offset:+00;-00;+00}:00", Tag = offset });
            }
            return items;
        }

        /// <summary>
        /// The TreeViewItem or TreeView that holds the item.
        /// </summary>
        public static ItemsControl GetSelectedTreeViewItemParent(TreeViewItem item)
        {
            return ItemsControl.ItemsControlFromItemContainer(item);
        }

        /// <summary>
        /// Factor -1 to 0 darkens (-0.3 takes 30% off each channel), 0 to 1 lightens towards
        /// white; alpha stays.
        /// </summary>
        public static Color DarkenColorByFactor(Color color, double factor)
        {
            double r = color.R, g = color.G, b = color.B;
            if (factor < 0)
            {
                r *= 1 + factor;
                g *= 1 + factor;
                b *= 1 + factor;
            }
            else
            {
                r += (255 - r) * factor;
                g += (255 - g) * factor;
                b += (255 - b) * factor;
            }
            return Color.FromArgb(color.A, (byte)r, (byte)g, (byte)b);
        }

        #endregion

        #region Charts

        public static List<Bar> GetM4DataList(OHLCDataList data)
        {
            return data.Data.Select(x => new Bar { BarTime = x.Date, Open = x.Open, High = x.High, Low = x.Low, Close = x.Close }).ToList();
        }

        /// <summary>
        /// The closes as a line.
        /// </summary>
        public static List<LineChartEntry> GetM4LineList(OHLCDataList data)
        {
            return data.Data.Select(x => new LineChartEntry(x.Date, x.Close)).ToList();
        }

        /// <summary>
        /// One column per month that has a value, titled like "Jan 2020".
        /// </summary>
        public static List<ColumnDataPoint> ReturnsToColumnChart(List<StrategyYearReturns> returns)
        {
            var points = new List<ColumnDataPoint>();
            foreach (StrategyYearReturns year in returns)
            {
                foreach (StrategyMonthReturns month in year.Months.Where(x => x.Value.HasValue))
                {
                    string title = new DateTime(year.Year, month.Month, 1).ToString("MMM yyyy", CultureInfo.InvariantCulture);
                    points.Add(new ColumnDataPoint { Title = title, Value = month.Value.Value, SeriesID = title });
                }
            }
            return points;
        }

        #endregion
    }
}
