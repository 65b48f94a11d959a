/*
 * Reads delimited text files, workbooks and CSV text held in a string into the program's price
 * bars, breadth indicators, yield series, loan records and date lists, and shows a file picker for
 * choosing such files. Almost every reader follows one pattern: a LumenWorks CsvReader wraps the
 * source, records are read in turn, and fields are picked either by fixed positions or by column
 * indices taken from a settings object. Parsing goes through Common's nullable helpers or the
 * private converters at the top. The column helpers return numbered labels that a caller can show
 * when choosing which index holds each field. Readers differ in how they treat a bad field: some
 * drop the row, some return null with an error message, some substitute zero, some throw, and the
 * calendar readers stop quietly. Each CSV reader is created in a using statement inside its own
 * method, so no state is shared between calls.
 */
using DordeRo.Domain.Analysis.TechnicalAnalysis.TAIndicators;
using DordeRo.Domain.Brokers.UnifiedData;
using DordeRo.Domain.Data;
using DordeRo.Domain.Enums;
using LumenWorks.Framework.IO.Csv;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace DordeRo.Domain.Helpers
{
    /// <summary>
    /// Class containing methods for reading various types of files
    /// </summary>
    public static class FileReader
    {
        /// <summary>
        /// Prepares a number as written in the loan exports for parsing: spaces, euro signs and
        /// percent signs are removed, and every comma becomes a dot before an invariant-culture
        /// parse with NumberStyles.Any. For example, "1 234,56 €" becomes "1234.56" and yields
        /// 1234.56, and "12,5 %" yields 12.5. A string that still fails to parse, including an
        /// empty one, gives null rather than throwing, so callers store missing values as null.
        /// </summary>
        private static double? ConvertFinbeeDouble(string input)
        {
            var inp = input.Replace(" ", string.Empty).Replace("€", string.Empty).Replace("%", string.Empty).Replace(",", ".");

            if (double.TryParse(inp, NumberStyles.Any, CultureInfo.InvariantCulture, out double result))
            {
                return result;
            }

            return null;
        }

        /// <summary>
        /// Strips the texts "metai" and " or more", so "5 metai" parses as 5 and "10 or more" as
        /// 10; int.TryParse with its default style accepts the trailing space that is left.
        /// Anything else that is not a whole number, including a decimal, returns null.
        /// </summary>
        private static int? ConvertFinbeeInt(string input)
        {
            var inp = input.Replace("metai", string.Empty).Replace(" or more", string.Empty);
            if (int.TryParse(inp, out int result))
            {
                return result;
            }

            return null;
        }


        /// <summary>
        /// Lists the header names of a delimited file so a caller can choose which column holds
        /// each field. Each CsvColumn carries the zero-based index the readers use, the raw header
        /// and a one-based display label; headers "Date" and "Close" give (0, "Date", "1 - Date")
        /// and (1, "Close", "2 - Close"). The reader is always opened with headers enabled, so the
        /// first line is treated as the header row.
        /// </summary>
        public static List<CsvColumn> GetColumnsCsv(string csvPath, char delimiter)
        {
            using var csv = new CsvReader(new StreamReader(csvPath), true, delimiter);

            var headers = csv.GetFieldHeaders();

            // i starts at 1 for the label, so the stored index i - 1 matches csv[index] in the
            // readers.
            var i = 1;
            var columns = new List<CsvColumn>();
            foreach (var header in headers)
            {
                columns.Add(new CsvColumn(i - 1, header, $"{i} - {header}"));
                i++;
            }

            return columns;
        }

        /// <summary>
        /// Uses the same labelling for a workbook, taken from the cells of the first row of its
        /// first worksheet. Only the "n - text" strings are returned, so a caller recovers the
        /// zero-based index by subtracting one from n.
        /// </summary>
        internal static List<string> GetColumnsExcel(string filePath)
        {
            // ToList()[0] throws if the workbook has no worksheet, and First() below throws if
            // that sheet has no rows.
            var worksheet = Excel.Workbook.Worksheets(filePath).ToList()[0];

            int i = 1;
            var columns = new List<string>();

            foreach (var cell in worksheet.Rows.First().Cells)
            {
                columns.Add($"{i} - {cell.Text}");
                i++;
            }

            return columns;
        }

        /// <summary>
        /// Reads cached bars in a fixed layout: column 0 is the time, 1 to 4 are open, high, low
        /// and close, and 5 is the volume. A row is kept only when all six fields parse. Any other
        /// row, including one with an empty volume, is dropped with no error, unlike ReadCsv, which
        /// turns a missing volume into 0.
        /// </summary>
        internal static List<OHLCEntry> ReadCacheCsv(string path, bool hasHeadersRow, char delimiter)
        {
            using var csv = new CsvReader(new StreamReader(path), hasHeadersRow, delimiter);

            if (hasHeadersRow)
            {
#pragma warning disable CS0168 // Variable is declared but never used - far naudojamas, nes reikia kard paimt headerius
                var headers = csv.GetFieldHeaders();
#pragma warning restore CS0168 // Variable is declared but never used
            }

            List<OHLCEntry> output = new List<OHLCEntry>();

            int row = 0;
            while (csv.ReadNextRecord())
            {
                DateTime? time = new DateTime();
                time = Common.TryParseDateNullable(csv[0]);

                double? open = Common.TryParseDoubleNullable(csv[1]);
                double? high = Common.TryParseDoubleNullable(csv[2]);
                double? low = Common.TryParseDoubleNullable(csv[3]);
                double? close = Common.TryParseDoubleNullable(csv[4]);
                long? volume = Common.TryParseLongNullable(csv[5]);

                if (time.HasValue && open.HasValue && high.HasValue && low.HasValue && close.HasValue && volume.HasValue)
                {
                    var entry = new OHLCEntry();
                    entry.Initialize(time.Value, open.Value, high.Value, low.Value, close.Value, volume.Value);

                    output.Add(entry);
                }

                row++;
            }

            return output;
        }


        /// <summary>
        /// Loads contract descriptions from a semicolon-separated file with a header row, passing
        /// the first six columns to ContractInformation.Initialize in order. Column 4 is parsed
        /// with the invariant culture, so it needs a dot as the decimal point. Double.Parse throws
        /// on a bad or empty value, which ends the whole read with an exception rather than
        /// skipping that row.
        /// </summary>
        public static List<ContractInformation> ReadIBSymbols(string csvPath)
        {
            using var csv = new CsvReader(new StreamReader(csvPath), true, ';');

            List<ContractInformation> info = new List<ContractInformation>();

            while (csv.ReadNextRecord())
            {
                ContractInformation c = new ContractInformation();
                c.Initialize(csv[0], csv[1], csv[2], csv[3], Double.Parse(csv[4], CultureInfo.InvariantCulture), csv[5]);
                info.Add(c);
            }

            return info;
        }

        /// <summary>
        /// Imports one price series using the file path, delimiter, header flag and zero-based
        /// column indices in the settings, then wraps the bars in an Instrument. On success, error
        /// is empty and the Instrument holds a single OHLCDataList built with settings.Timeframe.
        /// When a row fails and SkipEmptyEntries is false, the method returns null at that row, and
        /// error names the fields that failed.
        /// </summary>
        public static Instrument ReadCsv(LogMessenger log, DataImportSettingsCsv settings, out string error)
        {
            using var csv = new CsvReader(new StreamReader(settings.FilePath), settings.HasHeadersRow, settings.Delimiter);

            if (settings.HasHeadersRow)
            {
#pragma warning disable CS0168 // Variable is declared but never used - far naudojamas, nes reikia kard paimt headerius
                var headers = csv.GetFieldHeaders();
#pragma warning restore CS0168 // Variable is declared but never used
            }

            var dataEntries = new List<OHLCEntry>();

            var row = 0;
            while (csv.ReadNextRecord())
            {
                DateTime? time = new DateTime();
                time = Common.TryParseDateNullable(csv[settings.DateColIndex]);

                // With a separate time column, the date part of the date field is joined with the
                // time of day from the time field; if "2021-03-05" and "14:30" both parse, the bar
                // time is 2021-03-05 14:30. If either one fails, time keeps whatever the date
                // field alone produced.
                if (settings.HasTimeField)
                {
                    var timeAdd = Common.TryParseDateNullable(csv[settings.TimeColIndex]);

                    if (time.HasValue && timeAdd.HasValue) time = time.Value.Date + timeAdd.Value.TimeOfDay;
                }


                var open = Common.TryParseDoubleNullable(csv[settings.OpenColIndex]);
                var high = Common.TryParseDoubleNullable(csv[settings.HighColIndex]);
                var low = Common.TryParseDoubleNullable(csv[settings.LowColIndex]);
                var close = Common.TryParseDoubleNullable(csv[settings.CloseColIndex]);
                var volume = Common.TryParseLongNullable(csv[settings.VolumeColIndex]);

                // A missing or unparsable volume becomes 0, so volume never causes a row to be
                // rejected and series without volume still import.
                if (volume == null)
                    volume = 0;

                if (time.HasValue && open.HasValue && high.HasValue && low.HasValue && close.HasValue && volume.HasValue)
                {
                    // With custom indicators enabled, the bar is built through the Initialize
                    // overload that takes an indicator list, and an empty list is passed here.
                    if (settings.HasCustomIndis)
                    {
                        var top = Common.TryParseDoubleNullable(csv[settings.LTForceTop]);
                        var bot = Common.TryParseDoubleNullable(csv[settings.LTForceBot]);


                        var entryIndis = new List<TAIndicator>();


                        var entry = new OHLCEntry();
                        entry.Initialize(time.Value, open.Value, high.Value, low.Value, close.Value, volume.Value, entryIndis);

                        dataEntries.Add(entry);
                    }
                    else
                    {
                        var entry = new OHLCEntry();
                        entry.Initialize(time.Value, open.Value, high.Value, low.Value, close.Value, volume.Value);

                        dataEntries.Add(entry);
                    }
                }
                else
                {
                    // The message names each failing field by its zero-based column index. row
                    // counts data records from 0 and is advanced for every record, skipped ones
                    // included, so it matches the record's position after any header.
                    error = $"Error at row {row}. The following field values failed parsing: ";
                    if (!time.HasValue)
                        error += $"Field {settings.DateColIndex} failed parsing Date value. ";
                    if (!open.HasValue)
                        error += $"Field {settings.OpenColIndex} failed parsing Open value. ";
                    if (!high.HasValue)
                        error += $"Field {settings.HighColIndex} failed parsing High value. ";
                    if (!low.HasValue)
                        error += $"Field {settings.LowColIndex} failed parsing Low value. ";
                    if (!close.HasValue)
                        error += $"Field {settings.CloseColIndex} failed parsing Close value. ";
                    if (!volume.HasValue)
                        error += $"Field {settings.VolumeColIndex} failed parsing Volume value. ";

                    // With SkipEmptyEntries set, the bad row is left out and reading continues.
                    // Without it, the import stops here, returns null, and leaves error holding
                    // the message for this row.
                    if (!settings.SkipEmptyEntries) return null;
                }


                row++;
            }


            // Reaching the end of the file counts as success, and error is set to empty.
            error = string.Empty;

            OHLCDataList data = new OHLCDataList();
            data.Initialize(settings.Timeframe, dataEntries, log);

            // The Instrument takes a list of data lists; this import supplies exactly one.
            List<OHLCDataList> origin = new List<OHLCDataList>() { data };

            var market = new Instrument();
            market.Initialize(settings.Symbol, settings.Timeframe, settings.FullLotSize, settings.PointSize, settings.PricePerPoint, settings.BaseCurrency, origin, settings.Leverage);

            market.IsDataSet = true;

            return market;
        }

        /// <summary>
        /// Reads market breadth values described by the settings into one TAIndicator per row. The
        /// date and optional time columns are combined as in ReadCsv, and the above, inside and
        /// below columns must all parse. Unlike ReadCsv there is no skip option: the first bad row
        /// makes the method return null with error filled in, while a fully parsed file returns the
        /// list with error empty.
        /// </summary>
        public static List<TAIndicator> ReadIndicatorBreadthCsv(IndicatorImportBreadthSettings settings, out string error)
        {
            using var csv = new CsvReader(new StreamReader(settings.FilePath), settings.HasHeadersRow, settings.Delimiter);


            if (settings.HasHeadersRow)
            {
#pragma warning disable CS0168 // Variable is declared but never used - far naudojamas, nes reikia kard paimt headerius
                var headers = csv.GetFieldHeaders();
#pragma warning restore CS0168 // Variable is declared but never used
            }

            var breadth = new List<TAIndicator>();

            var row = 0;
            while (csv.ReadNextRecord())
            {
                DateTime? time = new DateTime();
                time = Common.TryParseDateNullable(csv[settings.DateColIndex]);

                if (settings.HasTimeField)
                {
                    var timeAdd = Common.TryParseDateNullable(csv[settings.TimeColIndex]);

                    if (time.HasValue && timeAdd.HasValue) time = time.Value.Date + timeAdd.Value.TimeOfDay;
                }


                var above = Common.TryParseDoubleNullable(csv[settings.AboveColIndex]);
                var inside = Common.TryParseDoubleNullable(csv[settings.InsideColIndex]);
                var below = Common.TryParseDoubleNullable(csv[settings.BelowColIndex]);



                if (time.HasValue && above.HasValue && inside.HasValue && below.HasValue)
                {

                    // Each row becomes its own TASBreadth indicator. Values holds above, inside,
                    // below and then the time, in that order, so consumers read them by position.
                    // Settings holds MarketIndex.Undefined, and the indicator is painted below the
                    // chart.
                    var breadthEntry = new TAIndicator
                    {
                        Type = Indicators.TASBreadth,
                        Settings = new List<object> { MarketIndex.Undefined },
                        Values = new List<object> { above.Value, inside.Value, below.Value, time.Value },
                        PaintLocation = IndicatorLocations.BelowChartNoRange
                    };

                    breadth.Add(breadthEntry);


                }
                else
                {
                    error = $"Error at row {row}. The following field values failed parsing: ";
                    if (!time.HasValue)
                        error += $"Field {settings.DateColIndex} failed parsing Date value. ";
                    if (!above.HasValue)
                        error += $"Field {settings.AboveColIndex} failed parsing Open value. ";
                    if (!inside.HasValue)
                        error += $"Field {settings.InsideColIndex} failed parsing High value. ";
                    if (!below.HasValue)
                        error += $"Field {settings.BelowColIndex} failed parsing Low value. ";


                    return null;
                }


                row++;
            }


            error = string.Empty;

            return breadth;
        }


        internal static void ReadExcel(string csvPath)
        {
            var worksheet = Excel.Workbook.Worksheets(csvPath).ToList()[0];


            var headers = true;

            var row = 0;
            foreach (var r in worksheet.Rows)
            {
                row++;

                if (headers)
                    headers = false;
            }
        }

        /// <summary>
        /// Shows the platform open-file dialog, filtered to the given extensions, and returns the
        /// chosen file's name and full path. For ["csv", "txt"] the filter is "CSV Files
        /// (*.csv)|*.csv|TXT Files (*.txt)|*.txt", with one pair per extension in the order given.
        /// Cancelling or closing the dialog returns null. An exception while building the result is
        /// first logged through log, and then null is returned.
        /// </summary>
        public static OpenFileDialogResult OpenFileDialog(string[] extensions, LogMessenger log)
        {
            var openFileDialog = new OpenFileDialog();
            var filterEntries = new List<string>();
            foreach (var extension in extensions)
            {
                filterEntries.Add($"{extension.ToUpper()} Files (*.{extension.ToLower()})|*.{extension.ToLower()}");
            }
            openFileDialog.Filter = string.Join("|", filterEntries);
            // DefaultExt is appended to rather than assigned, so a new dialog ends up with ".csv",
            // which the dialog adds when the user types a name without an extension.
            openFileDialog.DefaultExt += (".csv"); // Default file extension

            var result = openFileDialog.ShowDialog();

            // ShowDialog returns a nullable bool, and only true means a file was chosen; false and
            // null both fall through to return null.
            if (result == true)
            {
                try
                {
                    // SafeFileName is the file name without its folder, and FileName is the full
                    // path.
                    return new OpenFileDialogResult(openFileDialog.SafeFileName, openFileDialog.FileName);
                }
                catch (Exception e)
                {
                    log.AppendError(e.ToString());
                    return null;
                }
            }

            return null;
        }

        /// <summary>
        /// Groups parsers for CSV text that arrives as an API response string rather than as a
        /// file.
        /// </summary>
        internal class APIQuandl
        {
            public APIQuandl()
            {

            }

            /// <summary>
            /// Parses comma-separated text with a header row into the Treasury yield series. Column
            /// 0 is the date, and columns 1 to 11 are the 1, 3 and 6 month and the 1, 2, 3, 5, 7,
            /// 10, 20 and 30 year rates. Each row adds one point with the same date to each of the
            /// eleven lists, so the lists stay equal in length and aligned by index.
            /// </summary>
            internal static USTreasuryDailyYieldRates ReadYieldRatesCsv(string apiResponseCsv)
            {
                using var csv = new CsvReader(new StringReader(apiResponseCsv), true, ',');

                USTreasuryDailyYieldRates results = new USTreasuryDailyYieldRates();

                var row = 0;
                var headers = csv.GetFieldHeaders();
                while (csv.ReadNextRecord())
                {
                    // DateTime.Parse uses the current culture and throws on a bad date, which
                    // aborts the whole parse.
                    var date = DateTime.Parse(csv[0]);

                    // A missing or unparsable rate becomes 0 through GetValueOrDefault rather than
                    // being left out, so a gap shows up as a zero point in its series.
                    var month1 = Common.TryParseDoubleNullable(csv[1]).GetValueOrDefault();
                    var month3 = Common.TryParseDoubleNullable(csv[2]).GetValueOrDefault();
                    var month6 = Common.TryParseDoubleNullable(csv[3]).GetValueOrDefault();
                    var year1 = Common.TryParseDoubleNullable(csv[4]).GetValueOrDefault();
                    var year2 = Common.TryParseDoubleNullable(csv[5]).GetValueOrDefault();
                    var year3 = Common.TryParseDoubleNullable(csv[6]).GetValueOrDefault();
                    var year5 = Common.TryParseDoubleNullable(csv[7]).GetValueOrDefault();
                    var year7 = Common.TryParseDoubleNullable(csv[8]).GetValueOrDefault();
                    var year10 = Common.TryParseDoubleNullable(csv[9]).GetValueOrDefault();
                    var year20 = Common.TryParseDoubleNullable(csv[10]).GetValueOrDefault();
                    var year30 = Common.TryParseDoubleNullable(csv[11]).GetValueOrDefault();

                    results.Month1.Add(new LineChartEntry(date, month1));
                    results.Month3.Add(new LineChartEntry(date, month3));
                    results.Month6.Add(new LineChartEntry(date, month6));
                    results.Year1.Add(new LineChartEntry(date, year1));
                    results.Year2.Add(new LineChartEntry(date, year2));
                    results.Year3.Add(new LineChartEntry(date, year3));
                    results.Year5.Add(new LineChartEntry(date, year5));
                    results.Year7.Add(new LineChartEntry(date, year7));
                    results.Year10.Add(new LineChartEntry(date, year10));
                    results.Year20.Add(new LineChartEntry(date, year20));
                    results.Year30.Add(new LineChartEntry(date, year30));

                    row++;
                }

                return results;
            }
        }

        /// <summary>
        /// Reads two loan export layouts into HistoricalP2PLoanEntry rows, each with a derived
        /// P2PLoanStatus.
        /// </summary>
        internal class P2PLoans
        {
            /// <summary>
            /// Maps a status text without regard to case: "ok" gives Ok, "late" and "arrears" both
            /// give Late, "default" gives Default, and anything else, including an empty string,
            /// gives Unknown.
            /// </summary>
            static P2PLoanStatus GetStatus(string str)
            {
                if (str.ToLower() == "ok")
                {
                    return P2PLoanStatus.Ok;
                }
                else if (str.ToLower() == "late")
                {
                    return P2PLoanStatus.Late;
                }
                else if (str.ToLower() == "arrears")
                {
                    return P2PLoanStatus.Late;
                }
                else if (str.ToLower() == "default")
                {
                    return P2PLoanStatus.Default;
                }

                return P2PLoanStatus.Unknown;
            }

            /// <summary>
            /// Derives the status for the newer layout from the status text, the actual repayment
            /// date and the days late, checked in this order. "granted" with no days-late value or
            /// fewer than 10 days is Ok. "granted" with 10 to 89 days late and no repayment date is
            /// Late. "arrears" is Late whatever the other values. "granted" with 90 or more days
            /// and no repayment date is Default. "repaid" is Repaid. For example, "granted" with 45
            /// days gives Late and with 120 days gives Default, but "granted" with 45 days and a
            /// repayment date matches no branch and gives Unknown.
            /// </summary>
            static P2PLoanStatus GetStatus(string str, DateTime? actualRepayDate, int? daysLate)

            {
                if (str.ToLower() == "granted" && (daysLate == null || daysLate < 10))
                {
                    return P2PLoanStatus.Ok;
                }
                else if (str.ToLower() == "granted" && daysLate != null && daysLate >= 10 && daysLate < 90 && actualRepayDate is null)
                {
                    return P2PLoanStatus.Late;
                }
                else if (str.ToLower() == "arrears")
                {
                    return P2PLoanStatus.Late;
                }
                else if (str.ToLower() == "granted" && daysLate != null && daysLate >= 90 && actualRepayDate is null)
                {
                    return P2PLoanStatus.Default;
                }
                else if (str.ToLower() == "repaid")
                {
                    return P2PLoanStatus.Repaid;
                }

                return P2PLoanStatus.Unknown;

            }
            /// <summary>
            /// Reads the older export, which has a header row and a fixed order of 39 columns,
            /// numbered 0 to 38. Amounts, rates and counts go through the private number converters
            /// above, so bad numbers become null instead of stopping the read. Yes/no fields go
            /// through Common.ParseBool, text fields are copied unchanged, and the status comes
            /// from column 20 through the one-argument GetStatus.
            /// </summary>
            internal static List<HistoricalP2PLoanEntry> ReadHistoricalDataFinbee(string path)
            {
                using (CsvReader csv = new CsvReader(new StreamReader(path), true, ','))
                {

                    List<HistoricalP2PLoanEntry> loans = new List<HistoricalP2PLoanEntry>();

                    var row = 0;
                    var headers = csv.GetFieldHeaders();

                    while (csv.ReadNextRecord())
                    {

                        HistoricalP2PLoanEntry loan = new HistoricalP2PLoanEntry
                        {
                            ListingID = ConvertFinbeeInt(csv[0]),
                            CreationDate = Common.TryParseDateNullable(csv[1]),
                            LoanDisbursalDate = Common.TryParseDateNullable(csv[2]),
                            FirstInstallementDate = Common.TryParseDateNullable(csv[3]),
                            LoanDisbursedStatus = Common.ParseBool(csv[4]),
                            LoanPaidStatus = ConvertFinbeeInt(csv[5]),
                            Username = csv[6],
                            ListingTitle = csv[7],
                            ListingCategory = csv[8],
                            CreditScore = csv[9],
                            JobLossInsurance = Common.ParseBool(csv[10]),
                            LoanAmount = ConvertFinbeeDouble(csv[11]),
                            LoanPeriod = ConvertFinbeeInt(csv[12]),
                            EffectiveAnnualInerestRate = ConvertFinbeeDouble(csv[13]),
                            PrefferedRate = ConvertFinbeeDouble(csv[14]),
                            AmountOutstanding = ConvertFinbeeDouble(csv[15]),
                            MonthlyInstallement = ConvertFinbeeDouble(csv[16]),
                            RepaidLoan = ConvertFinbeeDouble(csv[17]),
                            InterestPaid = ConvertFinbeeDouble(csv[18]),
                            LatePayments = ConvertFinbeeInt(csv[19]),
                            LoanStatus = GetStatus(csv[20]),
                            MarketType = csv[21],
                            Gender = csv[22],
                            Town = csv[23],
                            Age = ConvertFinbeeInt(csv[24]),
                            Education = csv[25],
                            Employment = csv[26],
                            Occupation = csv[27],
                            EmploymentPeriod = ConvertFinbeeInt(csv[28]),
                            TotalEmployedYears = ConvertFinbeeInt(csv[29]),
                            Dependents = ConvertFinbeeInt(csv[30]),
                            MaritalStatus = csv[31],
                            CreditCheckDate = Common.TryParseDateNullable(csv[32]),
                            MonthlyHouseholdIncome = ConvertFinbeeDouble(csv[33]),
                            MonthlyHouseholdExpenses = ConvertFinbeeDouble(csv[34]),
                            AvailableIncome = ConvertFinbeeDouble(csv[35]),
                            DebtToIncomeRatio = ConvertFinbeeDouble(csv[36]),
                            OutstandingBadDebts = ConvertFinbeeDouble(csv[37]),
                            LastBadDebtTime = Common.TryParseDateNullable(csv[38])

                        };

                        loans.Add(loan);

                        row++;


                    }

                    return loans;
                }
            }

            /// <summary>
            /// Reads the newer export by position, with headers disabled. Columns 0 and 8 are not
            /// read. Column 9 supplies both the actual repayment date and an input to the status,
            /// and column 12 supplies both DaysLate and the status's days-late input.
            /// AmountOutstanding is the sum of columns 15 and 17, and nullable addition gives null
            /// if either part fails to parse: "100,50" and "20" give 120.5, but "100,50" and ""
            /// give null.
            /// </summary>
            internal static List<HistoricalP2PLoanEntry> ReadHistoricalDataFinbeeNew(string path)
            {
                using (CsvReader csv = new CsvReader(new StreamReader(path), false, ','))
                {

                    List<HistoricalP2PLoanEntry> loans = new List<HistoricalP2PLoanEntry>();

                    var row = 0;
                    var headers = csv.GetFieldHeaders();

                    while (csv.ReadNextRecord())
                    {
                        HistoricalP2PLoanEntry loan = new HistoricalP2PLoanEntry
                        {

                            ListingID = ConvertFinbeeInt(csv[1]),

                            CreditScore = csv[2],

                            LoanAmount = ConvertFinbeeDouble(csv[3]),

                            LoanDisbursalDate = Common.TryParseDateNullable(csv[4]),

                            EffectiveAnnualInerestRate = ConvertFinbeeDouble(csv[5]),

                            LoanPeriod = ConvertFinbeeInt(csv[6]),

                            BorrowerType = csv[7],

                            ActualRepaimentDate = Common.TryParseDateNullable(csv[9]),

                            ExpectedRepaimentDate = Common.TryParseDateNullable(csv[10]),

                            LoanStatus = GetStatus(csv[11], Common.TryParseDateNullable(csv[9]), ConvertFinbeeInt(csv[12])),

                            DaysLate = ConvertFinbeeInt(csv[12]),

                            ListingCategory = csv[13],

                            MonthlyInstallement = ConvertFinbeeDouble(csv[14]),

                            AmountOutstanding = (ConvertFinbeeDouble(csv[15]) + ConvertFinbeeDouble(csv[17])),

                            InterestPaid = ConvertFinbeeDouble(csv[18])
                        };

                        loans.Add(loan);

                        row++;


                    }

                    return loans;
                }
            }

        }

        /// <summary>
        /// Readers that turn CSV files of dates into calendar data.
        /// </summary>
        public class EconomicCalendar
        {
            /// <summary>
            /// Reads a comma-separated file with a header row, taking the date from column 0 in the
            /// exact form "yyyy/MM/dd" and the symbol from column 1. The first row that throws,
            /// such as one with a date in another form, ends the loop, and the entries read before
            /// it are returned with nothing logged. With a null format provider the current culture
            /// applies, and "/" in the format stands for that culture's date separator.
            /// </summary>
            public static List<EconomicCalendarCsvEntry> ReadCalendarCSV(string path)
            {
                using (CsvReader csv = new CsvReader(new StreamReader(path), true, ','))
                {

                    List<EconomicCalendarCsvEntry> entries = new List<EconomicCalendarCsvEntry>();

                    var row = 0;
                    var headers = csv.GetFieldHeaders();

                    try
                    {
                        while (csv.ReadNextRecord())
                        {
                            EconomicCalendarCsvEntry entry = new EconomicCalendarCsvEntry()
                            {
                                Date = System.DateTime.ParseExact(csv[0], "yyyy/MM/dd", null),
                                Symbol = csv[1],
                            };
                            entries.Add(entry);

                            row++;
                        }
                    }
                    catch (Exception)
                    {

                    }

                    return entries;
                }
            }

            /// <summary>
            /// Applies the same date rule to a list of holidays, taking only column 0. The reader
            /// is opened with headers enabled, so the first line is not returned as a date, and a
            /// row that fails likewise ends the list early.
            /// </summary>
            public static List<DateTime> ReadBankHolidaysCSV(string path)
            {
                using (CsvReader csv = new CsvReader(new StreamReader(path), true, ','))
                {

                    List<DateTime> entries = new List<DateTime>();

                    var row = 0;

                    try
                    {
                        while (csv.ReadNextRecord())
                        {
                            var parsedDate = System.DateTime.ParseExact(csv[0], "yyyy/MM/dd", null);

                            entries.Add(parsedDate);

                            row++;
                        }
                    }
                    catch (Exception)
                    {

                    }

                    return entries;
                }
            }
        }
    }
}
