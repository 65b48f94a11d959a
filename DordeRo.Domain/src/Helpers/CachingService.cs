/*
 * Keeps a file cache of market data in Constants.Paths.DataCachingFolder, with one subfolder per
 * broker DisplayName. Historical bars go to ';'-separated text files named
 * symbol_timeframe_from_to_cachedAt. IsCached matches those names against a requested range, and
 * LoadCachedHistoricalData reads the newest one back through FileReader.ReadCacheCsv. Portfolios
 * are stored whole, as XML in PCache_ files or with ZeroFormatter in ZeroPCache_ files, and
 * GetPortfolioCacheFiles lists both kinds. Every lookup gets its metadata by splitting file names
 * on '_' and parsing the date parts with the same dash-separated format, so names must keep that
 * layout.
 */
using DordeRo.Domain.Brokers.UnifiedData;
using DordeRo.Domain.Data;
using DordeRo.Domain.Enums;
using MoreLinq;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;

namespace DordeRo.Domain.Helpers
{
    public static class CachingService
    {
        /// <summary>
        /// True when at least one bar file for the symbol and timeframe covers the request. Its
        /// first date must be at or before from, and its last date must reach the bound
        /// Common.GetStartDateFromBarCount gives for one bar from to. Its write time must reach the
        /// same bound computed from now. Returns false when the broker folder does not exist.
        /// </summary>
        internal static bool IsCached(Inheritance.Broker broker, string symbol, Enums.Timeframes timeframe, DateTime from, DateTime to)
        {
            string brokerFolder = Path.Combine(Constants.Paths.DataCachingFolder, broker.DisplayName);
            if (Directory.Exists(brokerFolder))
            {
                string[] files = Directory.GetFiles(brokerFolder)
                                 .Select(file => Path.GetFileName(file))
                                 .ToArray();
                // The symbol test runs first and && short-circuits, so other files, such as
                // portfolio caches, are never date-parsed here. A symbol containing '_' never
                // matches, because the split cuts it apart.
                var matches = files.Where(x => x.Split('_')[0] == symbol &&
                                            x.Split('_')[1] == timeframe.ToString() &&
                                            DateTime.ParseExact(x.Split('_')[2], "yyyy-MM-dd HH'-'mm'-'ss", null) <= from &&
                                            DateTime.ParseExact(x.Split('_')[3], "yyyy-MM-dd HH'-'mm'-'ss", null) >= Common.GetStartDateFromBarCount(timeframe, 1, to) &&
                                            DateTime.ParseExact(x.Split('_')[4], "yyyy-MM-dd HH'-'mm'-'ss", null) >= Common.GetStartDateFromBarCount(timeframe, 1, DateTime.Now)
                                             ).ToArray(); // Last cache > Last bar
                return matches.Length > 0;
            }
            else
                return false;
        }

        /// <summary>
        /// Picks the newest file for the symbol and timeframe by the write time in the fifth name
        /// part, without checking the range it covers; range and freshness are tested only in
        /// IsCached. Returns null when the broker folder is missing.
        /// </summary>
        internal static List<OHLCEntry> LoadCachedHistoricalData(Inheritance.Broker broker, string symbol, Enums.Timeframes timeframe)
        {
            string brokerFolder = Path.Combine(Constants.Paths.DataCachingFolder, broker.DisplayName);
            if (Directory.Exists(brokerFolder))
            {
                string[] files = Directory.GetFiles(brokerFolder)
                                .Select(file => Path.GetFileName(file))
                                .ToArray();
                var matches = files.Where(x => x.Split('_')[0] == symbol &&
                                            x.Split('_')[1] == timeframe.ToString());

                // With several matches the most recently written file wins; with none, First
                // throws.
                string latest = matches.MaxBy(x => DateTime.ParseExact(x.Split('_')[4], "yyyy-MM-dd HH'-'mm'-'ss", null)).First();
                string path = Path.Combine(brokerFolder, latest);
                // The ';' matches the separator that CacheHistoricalData writes.
                return FileReader.ReadCacheCsv(path, true, ';');
            }
            else
                return null;
        }

        /// <summary>
        /// Writes the bars as the file IsCached and LoadCachedHistoricalData look for:
        /// symbol_timeframe_from_to_cachedAt, from and to being the first and last bar dates. The
        /// content is ';'-separated text with a header row, one bar per row as date, open, high,
        /// low, close, volume, which FileReader.ReadCacheCsv reads back. No bars, no file.
        /// </summary>
        internal static void CacheHistoricalData(Inheritance.Broker broker, List<OHLCEntry> data, string symbol, Enums.Timeframes timeframe)
        {
            if (data == null || data.Count == 0)
            {
                return;
            }

            // Name dates are the earliest and latest bar dates, whatever the list order. They use
            // '-' between time parts because ':' is not allowed in Windows file names; the rows
            // inside the file keep ':'.
            var f = data.Min(x => x.Date).ToString("yyyy-MM-dd HH'-'mm'-'ss");
            var t = data.Max(x => x.Date).ToString("yyyy-MM-dd HH'-'mm'-'ss");
            // Local write time, which IsCached compares with a bound taken from DateTime.Now. Two
            // writes of the same range within one second produce the same name, and the later one
            // replaces the earlier file.
            var cachedAt = DateTime.Now.ToString("yyyy-MM-dd HH'-'mm'-'ss");
            var filename = string.Format("{0}_{1}_{2}_{3}_{4}", symbol, timeframe, f, t, cachedAt);
            string brokerFolder = Path.Combine(Constants.Paths.DataCachingFolder, broker.DisplayName);
            Directory.CreateDirectory(brokerFolder);

            using (var writer = new StreamWriter(Path.Combine(brokerFolder, filename)))
            {
                writer.WriteLine("Date;Open;High;Low;Close;Volume");
                foreach (OHLCEntry bar in data)
                {
                    // 'R' writes values that parse back to the same number. The invariant culture
                    // keeps '.' as the decimal point whatever the machine locale, so the ';' split
                    // and the reader see one fixed layout.
                    writer.WriteLine(string.Join(";",
                        bar.Date.ToString("yyyy-MM-dd HH':'mm':'ss", CultureInfo.InvariantCulture),
                        bar.Open.ToString("R", CultureInfo.InvariantCulture),
                        bar.High.ToString("R", CultureInfo.InvariantCulture),
                        bar.Low.ToString("R", CultureInfo.InvariantCulture),
                        bar.Close.ToString("R", CultureInfo.InvariantCulture),
                        bar.Volume.ToString(CultureInfo.InvariantCulture)));
                }
            }
        }

        /// <summary>
        /// Matches both PCache and ZeroPCache files whose second name part equals the portfolio
        /// name. A portfolio name containing '_' never matches. Returns null rather than an empty
        /// list when the broker folder is missing.
        /// </summary>
        public static List<PortfolioCacheFile> GetPortfolioCacheFiles(Inheritance.Broker broker, Inheritance.Portfolio portfolio)
        {
            string brokerFolder = Path.Combine(Constants.Paths.DataCachingFolder, broker.DisplayName);
            if (Directory.Exists(brokerFolder))
            {
                var files = Directory.GetFiles(brokerFolder)
                 .Select(file => Path.GetFileName(file))
                 .ToArray(); var matches = files.Where(x => (x.Split('_')[0] == "ZeroPCache" ||
                                                            x.Split('_')[0] == "PCache") &&
                                                            x.Split('_')[1] == portfolio.Name);
                List<PortfolioCacheFile> list = new List<PortfolioCacheFile>();
                foreach (var el in matches)
                {
                    list.Add(new PortfolioCacheFile(el));
                }
                return list;
            }
            else
                return null;
        }

        /// <summary>
        /// Portfolio saving and loading both go through the XML variants, so
        /// LoadCachedPortfolioData reads back what this writes.
        /// </summary>
        internal static void CachePortfolioData(Inheritance.Broker broker, Inheritance.Portfolio portfolio, List<Instrument> data, List<Enums.Timeframes> tfs, DateTime from, DateTime to)
        {
            CachePortfolioDataXML(broker, portfolio, data, tfs, from, to);
        }

        /// <summary>
        /// The file argument is a bare name inside the broker folder. Only the XML format is read
        /// here; ZeroPCache_ files need LoadCachedPortfolioDataZero.
        /// </summary>
        internal static Inheritance.Portfolio LoadCachedPortfolioData(Inheritance.Broker broker, string file)
        {
            return LoadCachedPortfolioDataXML(broker, file);
        }

        internal static void CachePortfolioDataZero(Inheritance.Broker broker, Inheritance.Portfolio portfolio, List<Instrument> data, List<Enums.Timeframes> tfs, DateTime from, DateTime to)
        {
            // Timeframes are joined with '-' into one name part, so a '_' split still finds the
            // portfolio name at index 1.
            string tfList = string.Join("-", tfs.Select(s => s.ToString()).ToArray());
            var f = from.ToString("yyyy-MM-dd HH'-'mm'-'ss");
            var t = to.ToString("yyyy-MM-dd HH'-'mm'-'ss");
            var cachedAt = DateTime.Now
                .ToString("yyyy-MM-dd HH'-'mm'-'ss");
            var filename = string.Format("ZeroPCache_{0}_{1}_{2}_{3}_{4}", portfolio.Name, tfList, f, t, cachedAt);
            string brokerFolder = Path.Combine(Constants.Paths.DataCachingFolder, broker.DisplayName);
            string path = Path.Combine(brokerFolder, filename);
            if (!Directory.Exists(brokerFolder))
            {
                Directory.CreateDirectory(brokerFolder);
            }
            // File.WriteAllBytes replaces any file already at that name.
            byte[] bytes = ZeroFormatter.ZeroFormatterSerializer.Serialize(portfolio);
            File.WriteAllBytes(path, bytes);
        }

        internal static Inheritance.Portfolio LoadCachedPortfolioDataZero(Inheritance.Broker broker, string file)
        {
            string brokerFolder = Path.Combine(Constants.Paths.DataCachingFolder, broker.DisplayName);
            string path = Path.Combine(brokerFolder, file);
            Inheritance.Portfolio result = null;
            // A missing file yields null instead of an exception.
            if (File.Exists(path))
            {
                byte[] bytes = File.ReadAllBytes(path);
                result = ZeroFormatter.ZeroFormatterSerializer.Deserialize<Inheritance.Portfolio>(bytes);
            }
            return result;
        }

        internal static void CachePortfolioDataXML(Inheritance.Broker broker, Inheritance.Portfolio portfolio, List<Instrument> data, List<Enums.Timeframes> tfs, DateTime from, DateTime to)
        {
            // Any exception, from an unwritable folder to a portfolio that XmlSerializer cannot
            // handle, is caught and dropped, so the caller gets no sign that nothing was cached.
            try
            {
                string tfList = string.Join("-", tfs.Select(s => s.ToString()).ToArray());
                var f = from.ToString("yyyy-MM-dd HH'-'mm'-'ss");
                var t = to.ToString("yyyy-MM-dd HH'-'mm'-'ss");
                var cachedAt = DateTime.Now
                    .ToString("yyyy-MM-dd HH'-'mm'-'ss");
                var filename = string.Format("PCache_{0}_{1}_{2}_{3}_{4}", portfolio.Name, tfList, f, t, cachedAt);
                string brokerFolder = Path.Combine(Constants.Paths.DataCachingFolder, broker.DisplayName);
                string path = Path.Combine(brokerFolder, filename);
                if (!Directory.Exists(brokerFolder))
                {
                    Directory.CreateDirectory(brokerFolder);
                }
                XmlWriterSettings settings = new XmlWriterSettings();
                using (XmlWriter writer = XmlWriter.Create(path, settings))
                {
                    XmlSerializer serializer =
                        new XmlSerializer(typeof(Inheritance.Portfolio));
                    serializer.Serialize(writer, portfolio);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// There is no catch here: malformed XML makes Deserialize throw to the caller, while a
        /// missing file gives null.
        /// </summary>
        internal static Inheritance.Portfolio LoadCachedPortfolioDataXML(Inheritance.Broker broker, string file)
        {
            string brokerFolder = Path.Combine(Constants.Paths.DataCachingFolder, broker.DisplayName);
            string path = Path.Combine(brokerFolder, file);
            Inheritance.Portfolio result = null;
            XmlSerializer serializer =
                new XmlSerializer(typeof(Inheritance.Portfolio));
            if (File.Exists(path))
            {
                using (XmlReader reader = XmlReader.Create(path))
                {
                    result = (Inheritance.Portfolio)serializer.Deserialize(reader);
                }
            }
            return result;
        }
    }
}
