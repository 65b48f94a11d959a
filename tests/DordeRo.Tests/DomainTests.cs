using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using AmCharts.Windows.Column;
using DordeRo.Domain.Analysis;
using DordeRo.Domain.Analysis.DSMath;
using DordeRo.Domain.Brokers.APIConnectors;
using DordeRo.Domain.Brokers.UnifiedData;
using DordeRo.Domain.Data;
using DordeRo.Domain.Enums;
using DordeRo.Domain.Helpers;
using DordeRo.Domain.Helpers.Websockets;
using DordeRo.Domain.Inheritance;
using DordeRo.Domain.StrategyExecution;
using DordeRo.Domain.StrategyExecution.Results;
using Xunit;

namespace DordeRo.Tests
{
    /// <summary>
    /// Domain parts that load under Mono. The settings and log folders are pointed at a fresh
    /// temporary folder for each test, so no test touches the user's Documents folder.
    /// </summary>
    public class DomainTests : IDisposable
    {
        private readonly string settingsFolder = Constants.Paths.SettingsFolder;
        private readonly string logDir = Constants.Paths.LogDir;
        private readonly string temp = Path.Combine(Path.GetTempPath(), "dordero-tests-" + Guid.NewGuid().ToString("N"));

        public DomainTests()
        {
            Constants.Paths.SettingsFolder = Path.Combine(temp, "Settings");
            Constants.Paths.LogDir = Path.Combine(temp, "Log");
        }

        public void Dispose()
        {
            Constants.Paths.SettingsFolder = settingsFolder;
            Constants.Paths.LogDir = logDir;
            if (Directory.Exists(temp))
            {
                Directory.Delete(temp, true);
            }
        }

        [Fact]
        public void StoredSettingsComeBackAndKeepTheDefaultsTheFileLacks()
        {
            SettingsService.OverwriteConfig("DSGlobalConfig", new { MaxPortfolioSize = 7, DSAPIAddress = "http://127.0.0.1:1" });

            AppConfig loaded = SettingsService.LoadSettingsConfig("DSGlobalConfig", new AppConfig { LoggedInUser = "default user", MaxPortfolioSize = 3 });
            Assert.Equal(7, loaded.MaxPortfolioSize);
            Assert.Equal("http://127.0.0.1:1", loaded.DSAPIAddress);
            Assert.Equal("default user", loaded.LoggedInUser);
            Assert.Equal("http://127.0.0.1:1", SettingsService.LoadConfig<AppConfig>("DSGlobalConfig").DSAPIAddress);
        }

        [Fact]
        public void NothingStoredGivesTheDefaultsAndNoConfig()
        {
            AppConfig loaded = SettingsService.LoadSettingsConfig("DSGlobalConfig", new AppConfig { MaxPortfolioSize = 3 });

            Assert.Equal(3, loaded.MaxPortfolioSize);
            Assert.Null(SettingsService.LoadConfig<AppConfig>("DSGlobalConfig"));
        }

        [Fact]
        public void TwoWayHashGivesTheTextBackOnlyWithTheSameKey()
        {
            const string password = "hunter2-secret";

            string hidden = HashingService.TwoWayHashEncrypt(password, "autologin");

            Assert.DoesNotContain(password, Encoding.UTF8.GetString(Convert.FromBase64String(hidden)));
            Assert.Equal(password, HashingService.TwoWayHashDecrypt(hidden, "autologin"));
            string withWrongKey = null;
            try
            {
                withWrongKey = HashingService.TwoWayHashDecrypt(hidden, "another key");
            }
            catch (CryptographicException)
            {
            }
            Assert.NotEqual(password, withWrongKey);
        }

        [Fact]
        public void MedianTakesTheMiddleOfTheSortedValues()
        {
            // Sorted 1, 2, 4, 5: GetMedian (used by the ADX median) takes the lower middle value,
            // GetMedianSlow averages the two middle values.
            Assert.Equal(2, new List<double> { 5, 1, 4, 2 }.GetMedian());
            Assert.Equal(3, Median.GetMedianSlow(new double[] { 5, 1, 4, 2 }));
            Assert.Equal(4, Median.GetMedianSlow(new double[] { 9, 1, 4 }));
        }

        [Fact]
        public void RegressionFitsTheLeastSquaresLine()
        {
            // Only the last three values count: 1, 3, 5 rise by 2 a step.
            Assert.Equal(2, Regression.GetLinearRegressionK(new List<double> { 100, 1, 3, 5 }, 3), 10);
            // 1, 2, 6: slope 2.5, intercept 0.5.
            Assert.Equal(new[] { 0.5, 3, 5.5 }, Regression.LinearRegression(new List<double> { 1, 2, 6 }).Select(v => Math.Round(v, 10)));
        }

        [Fact]
        public void P2PAnalysisCountsDefaultsAndInterestOfTheKnownLoans()
        {
            // FinBee export: no header handling (the header row reads as an Unknown status and is
            // dropped); columns 1 id, 2 credit score, 5 interest, 6 period, 9 repaid on, 11 status,
            // 12 days late, 13 category, 18 interest paid.
            var lines = new List<string> { "No,Listing ID,Credit score,Amount,Disbursed,Interest,Period,Borrower,Country,Repaid on,Due,Status,Days late,Category,Installment,Principal left,Currency,Interest left,Interest paid" };
            for (int i = 0; i < 405; i++)
            {
                if (i < 320)
                {
                    // Score 1, 12 months: 16 defaulted (90 days late), 16 late (89), the rest on time;
                    // interest alternates 10 % and 14 %.
                    lines.Add(Loan(i, 1, i % 2 == 0 ? "10,00" : "14,00", 12, "", "Granted", i < 16 ? "90" : i < 32 ? "89" : ""));
                }
                else if (i < 400)
                {
                    lines.Add(Loan(i, 2, "20,00", 24, "2019-05-01", "Repaid", ""));
                }
                else
                {
                    lines.Add(Loan(i, 1, "99,00", 12, "", "Cancelled", "120"));
                }
            }
            string file = Path.Combine(temp, "finbee.csv");
            Directory.CreateDirectory(temp);
            File.WriteAllLines(file, lines);

            P2PLoanAnalysisResult result = new P2PAnalyzer().Execute(new P2PLoanAnalyzerSettings { HistoricalLoanDataFile = file });

            // 400 known loans (320 + 80 repaid); the 5 cancelled ones and the header are dropped.
            // Groups of 300 loans or fewer get no column, so only score 1 and period 12 show.
            Assert.Equal(400, result.TotalLoansAmount);
            Assert.Equal(16, result.DefaultAmount);
            Assert.Equal("1=5", Columns(result.DefaultsByCreditScrore));
            Assert.Equal("12=5", Columns(result.DefaultsByLoanTerm));
            Assert.Equal("12=320", Columns(result.CountByLoanTerm));
            Assert.Equal("12=12", Columns(result.InterestByLoanTerm));
            Assert.Equal("3=4", Columns(result.DefaultsByCategory));
        }

        private static string Loan(int id, int score, string interest, int months, string repaidOn, string status, string daysLate)
        {
            return $"{id},{id},{score},1000,2018-01-01,\"{interest} %\",{months},Private,LT,{repaidOn},2020-01-01,{status},{daysLate},3,90,0,EUR,0,50";
        }

        private static string Columns(List<ColumnDataPoint> columns)
        {
            return string.Join(";", columns.Select(c => c.Title + "=" + Math.Round(c.Value, 10)));
        }

        [Fact]
        public void RemovingADataSetFromAPortfolioDropsItsIdSoTheBacktestNoLongerReadsIt()
        {
            var portfolio = new Portfolio { Instruments = new List<Instrument>() };
            portfolio.AddInstrument(new Instrument { Id = "set-1", IsDataSet = true });
            portfolio.AddInstrument(new Instrument { Id = "set-2", IsDataSet = true });

            portfolio.RemoveInstrumentById("set-1");

            Assert.Equal(new[] { "set-2" }, portfolio.Instruments.Select(x => x.Id));
            Assert.Equal(new[] { "set-2" }, portfolio.DataSets);
        }

        [Fact]
        public void AWebsocketFrameIsDecodedOnlyOnceItIsWhole()
        {
            // A masked text frame with a 16-bit length over 32767, as a client sends a large message.
            string message = "{\"a\":\"" + new string('x', 40000) + "\"}";
            byte[] payload = Encoding.UTF8.GetBytes(message);
            byte[] mask = { 1, 2, 3, 4 };
            byte[] frame = new byte[] { 0x81, 0x80 + 126, (byte)(payload.Length >> 8), (byte)payload.Length }
                .Concat(mask).Concat(payload.Select((b, i) => (byte)(b ^ mask[i % 4]))).ToArray();

            Assert.Null(WSCommon.GetStringFromFrame((byte[])frame.Clone(), frame.Length - 1, out int cut));
            Assert.Equal(message, WSCommon.GetStringFromFrame(frame, frame.Length, out int frameLength));
            Assert.Equal(frame.Length, frameLength);
        }

        [Fact]
        public void LoginIsRefusedWhenNoLicenceServerAnswers()
        {
            // No server address stored: refused without a request.
            Assert.Equal("failed", new APIConnector.DSAPI(new LogMessenger("test")).Login("user", "password"));

            // A loopback port that was just freed: nothing listens there. The log is left out, as
            // a failed request logs a listed error, which needs WPF (PresentationFramework).
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            SettingsService.OverwriteConfig("DSGlobalConfig", new AppConfig { DSAPIAddress = $"http://127.0.0.1:{port}" });

            Assert.Equal("failed", new APIConnector.DSAPI(null).Login("user", "password"));
        }

        [Fact]
        public void BacktestStatisticsCountTheFinalDropAndOneMonthReturns()
        {
            // Month ends 100, 110, 121, then a fall to 90 on the last day.
            var pl = new List<LineChartEntry>
            {
                new LineChartEntry(new DateTime(2020, 1, 31), 100),
                new LineChartEntry(new DateTime(2020, 2, 29), 110),
                new LineChartEntry(new DateTime(2020, 3, 31), 121),
                new LineChartEntry(new DateTime(2020, 4, 30), 90),
            };

            // The open drawdown from 121 to 90 at the end is listed: 31, -25.62 %.
            DrawDown last = BacktestAnalysis.DrawDown.DrawdownsList(pl).Single();
            Assert.Equal(31, last.Amount, 10);
            Assert.Equal(-25.62, Math.Round(last.Percentage, 2));
            // A falling series has no new high; the whole span is the longest drawdown.
            Assert.Equal(TimeSpan.FromDays(30), BacktestAnalysis.DrawDown.LongestDrawdown(pl.Skip(2).ToList()));

            // Period 1: March is measured from the end of February (121 / 110), April from March.
            var months = BacktestAnalysis.Returns.RollingMonthlyPeriodPercentage(pl, 1).First(y => y.Year == 2020).Months;
            Assert.Equal(10, months[2].Value);
            Assert.Equal(-25.62, months[3].Value);

            // Fit 1, 2, 4 against data 1, 2, 3: residual 1, total (data about its mean 2) 2, so 50 %.
            var data = new List<LineChartEntry> { new LineChartEntry(new DateTime(2020, 1, 1), 1), new LineChartEntry(new DateTime(2020, 1, 2), 2), new LineChartEntry(new DateTime(2020, 1, 3), 3) };
            var fit = new List<LineChartEntry> { new LineChartEntry(new DateTime(2020, 1, 1), 1), new LineChartEntry(new DateTime(2020, 1, 2), 2), new LineChartEntry(new DateTime(2020, 1, 3), 4) };
            Assert.Equal(50, BacktestAnalysis.Misc.RSquared(data, fit));
        }

        private class ThrowingOrRecordingSubscriber : IMsgSubscriber
        {
            public bool Throw;
            public List<object> Got = new List<object>();
            public List<Type> SubscribedMsgs => new List<Type> { typeof(string) };

            public void OnMessageReceived(object msg)
            {
                Got.Add(msg);
                if (Throw) throw new InvalidOperationException("bad message");
            }
        }

        [Fact]
        public void ASubscriberThatThrowsDoesNotStopTheOthersFromGettingTheMessages()
        {
            var handler = new MessageHandler();
            var failing = new ThrowingOrRecordingSubscriber { Throw = true };
            var other = new ThrowingOrRecordingSubscriber();
            handler.AddSubscriber(failing);
            handler.AddSubscriber(other);

            handler.NotifySubscribers(new List<object> { "first", "second" });

            Assert.Equal(new object[] { "first", "second" }, other.Got);
        }

        [Fact]
        public void StrategyResultsKeepTheirTimeframeAndPrintWithAnEmptyStopSlot()
        {
            var close = new DiamondResultClose(Timeframes.h1, null, new Instrument { Symbol = "EURUSD" }, 0, 42, new object[0]);
            var goLong = new DiamondResultGoLongMarket(Timeframes.h1, null, new Instrument { Symbol = "EURUSD" }, 0, 1,
                new LimitClose[] { null, new LimitClose { ClosePrice = 1.5, CloseVolume = 1 } }, new LimitClose[0], new object[0]);

            Assert.Equal(Timeframes.h1, close.ExecutionTf);
            Assert.Contains("OCAGroup: ", goLong.ToString());
        }
    }
}
