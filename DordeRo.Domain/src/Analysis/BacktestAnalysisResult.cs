/*
 * Computes a full set of performance statistics for one backtest from its closed trades and
 * starting balance, all within the constructor. The constructor drops canceled trades, builds a
 * P&L curve from the rest, and derives drawdowns, growth, returns, win/loss counts, E-ratios and
 * risk-adjusted ratios from it in a fixed order, because later metrics read earlier ones. Some
 * charts and ratios are built inside blocking calls on the WPF application dispatcher. The Sharpe
 * and Sortino ratios are computed only when an internet check passes and treasury yield rates come
 * back. Anything not reached keeps the empty list or zero set by SetDefaultValues, and most public
 * metrics carry a RenderOptimizationChart flag and a DisplayName label.
 */
using System;
using System.Windows;
using System.Collections.Generic;
using DordeRo.Domain.Inheritance;
using System.Linq;
using DordeRo.Domain.Helpers;
using DordeRo.Domain.Brokers.APIConnectors;
using AmCharts.Windows.Column;
using DordeRo.Domain.Data;
using DordeRo.Domain.Enums;

namespace DordeRo.Domain.Analysis
{
    /// <summary>
    /// Holds the results of one analysis run. The values are computed once, in the constructor that
    /// takes the trade list; the setters are public, so other code can still overwrite them.
    /// </summary>
    public class BacktestAnalysisResult
    {
        #region Basic

        /// <summary>
        /// After construction this holds the input trades minus any in the Canceled state, and
        /// every count and E-ratio below is taken from this filtered list.
        /// </summary>
        [RenderOptimizationChart(false), DisplayName("Closed Trades")]
        public List<BacktesterTrade> ClosedTrades { get; set; }

        [RenderOptimizationChart(false), DisplayName("Start Date")]
        public DateTime BacktestStartDate { get; set; }

        [RenderOptimizationChart(false), DisplayName("End Date")]
        public DateTime BacktestEndDate { get; set; }

        [RenderOptimizationChart(false), DisplayName("Starting Balance")]
        public decimal StartingBalance { get; set; }

        [RenderOptimizationChart(false), DisplayName("Ending Balance")]
        public decimal EndingBalance { get; set; }

        [RenderOptimizationChart(true), DisplayName("Trade Count")]
        public int TradeCount { get; set; }

        [RenderOptimizationChart(true), DisplayName("Long Trade Count")]
        public int LongTradeCount { get; set; }

        [RenderOptimizationChart(true), DisplayName("Short Trade Count")]
        public int ShortTradeCount { get; set; }

        [RenderOptimizationChart(false), DisplayName("Closed P&L Amount")]
        public decimal ClosedPLAmt { get; set; }

        [RenderOptimizationChart(true), DisplayName("Closed P&L Percentage")]
        public decimal ClosedPLPer { get; set; }

        [RenderOptimizationChart(false), DisplayName("Average Trade Length")]
        public double AvgTradeLength { get; set; }

        [RenderOptimizationChart(false), DisplayName("Winning Trades")]
        public int ProfitableTrades { get; set; }

        [RenderOptimizationChart(true), DisplayName("Percentage of Winning Trades")]
        public double PercentProfitableTrades { get; set; }

        [RenderOptimizationChart(false), DisplayName("Losing Trades")]
        public int LosingTrades { get; set; }

        [RenderOptimizationChart(false), DisplayName("Percentage of Losing Trades")]
        public double PercentLosingTrades { get; set; }

        [RenderOptimizationChart(false), DisplayName("Winning Long Trades")]
        public int LongProfitableTrades { get; set; }

        [RenderOptimizationChart(true), DisplayName("Percentage of Winning Long Trades")]
        public double LongPercentProfitableTrades { get; set; }

        [RenderOptimizationChart(false), DisplayName("Losing Long Trades")]
        public int LongLosingTrades { get; set; }

        [RenderOptimizationChart(false), DisplayName("Percentage of Losing Long Trades")]
        public double LongPercentLosingTrades { get; set; }

        [RenderOptimizationChart(false), DisplayName("Winning Short Trades")]
        public int ShortProfitableTrades { get; set; }

        [RenderOptimizationChart(true), DisplayName("Percentage of Winning Short Trades")]
        public double ShortPercentProfitableTrades { get; set; }

        [RenderOptimizationChart(false), DisplayName("Losing Short Trades")]
        public int ShortLosingTrades { get; set; }

        [RenderOptimizationChart(false), DisplayName("Percentage of Losing Short Trades")]
        public double ShortPercentLosingTrades { get; set; }

        #endregion



        #region Charts
        [RenderOptimizationChart(false), DisplayName("P&L Chart")]
        public List<LineChartEntry> PLData { get; set; }

        /// <summary>
        /// Built from the closed trades, not from the P&amp;L curve. It has no display attributes,
        /// unlike most metrics here, and it feeds the per-trade and CTG Sharpe ratios.
        /// </summary>
        public List<LineChartEntry> GroupedTradeReturns { get; set; }

        [RenderOptimizationChart(false), DisplayName("Linear Regression of P&L Chart")]
        public List<LineChartEntry> PLDataLinearRegression { get; set; }

        [RenderOptimizationChart(false), DisplayName("Estimated Growth Chart")]
        public List<LineChartEntry> EstimatedGrowthChart { get; set; }

        [RenderOptimizationChart(false), DisplayName("Drawdown % Chart")]
        public List<LineChartEntry> DrawDownsDataPercent { get; set; }

        [RenderOptimizationChart(false), DisplayName("Drawdown Amount Chart")]
        public List<LineChartEntry> DrawDownsDataAmount { get; set; }

        [RenderOptimizationChart(true), DisplayName("Maximum Drawdown %")]
        public double MaxDrawDownPercentage { get; set; }

        [RenderOptimizationChart(false), DisplayName("Maximum Drawdown Amount")]
        public double MaxDrawDownAmount { get; set; }

        [RenderOptimizationChart(false), DisplayName("Average Drawdown %")]
        public double AvgDrawDownPercentage { get; set; }

        [RenderOptimizationChart(false), DisplayName("Average Drawdown Amount")]
        public double AvgDrawDownAmount { get; set; }

        [RenderOptimizationChart(false), DisplayName("Average Drawdown Length")]
        public TimeSpan AvgDrawDownLength { get; set; }

        [RenderOptimizationChart(false), DisplayName("E-Ratio Chart")]
        public List<BacktestAnalysisIndicators.ERatio> ERatios { get; set; }

        [RenderOptimizationChart(false), DisplayName("E-Ratio Full Data Chart")]
        public List<LineChartEntry> ERatioFullData { get; set; }

        [RenderOptimizationChart(false), DisplayName("E-Ratio Equalized Data Chart")]
        public List<LineChartEntry> ERatioEqualizedData { get; set; }

        [RenderOptimizationChart(false), DisplayName("Monthly Returns Data")]
        public List<BacktestAnalysisIndicators.StrategyYearReturns> MonthlyReturns { get; set; }


        [RenderOptimizationChart(false), DisplayName("Annual Returns Column Chart")]
        public List<ColumnDataPoint> AnnualReturnsColumnChart { get; set; }

        [RenderOptimizationChart(false), DisplayName("Monthly Returns Column Chart")]
        public List<ColumnDataPoint> MonthlyReturnsColumnChart { get; set; }

        #endregion



        #region Summary Metrics
        [RenderOptimizationChart(true), DisplayName("CAGR% (Compound Annual Growth Rate)")]
        public double CAGRPer { get; set; }

        [RenderOptimizationChart(false), DisplayName("CTG% (Compound Trade Growth)")]
        public double CTGPer { get; set; }

        [RenderOptimizationChart(true), DisplayName("R² (Benchmark - Growth)")]
        public double RSquaredGrowth { get; set; }

        [RenderOptimizationChart(false), DisplayName("Average Monthly Returns")]
        public double AvgMonthlyReturns { get; set; }

        [RenderOptimizationChart(true), DisplayName("Monthly Returns Standard Deviation")]
        public double MonthlyReturnsStandardDeviation { get; set; }

        [RenderOptimizationChart(false), DisplayName("Annualized Monthly Profits Standard Deviation")]
        public double AnnualizedMonthlyProfitsStandardDeviation { get; set; }

        [RenderOptimizationChart(false), DisplayName("Longest Drawdown")]
        public TimeSpan LongestDrawDown { get; set; }

        [RenderOptimizationChart(true), DisplayName("Longest Drawdown in Days")]
        public int LongestDrawDownDays { get; set; }

        [RenderOptimizationChart(false), DisplayName("Trailing Returns 1 year")]
        public double TrailingReturns1Y { get; set; }

        [RenderOptimizationChart(false), DisplayName("Trailing Returns 3 years")]
        public double TrailingReturns3Y { get; set; }

        [RenderOptimizationChart(false), DisplayName("Trailing Returns 5 years")]
        public double TrailingReturns5Y { get; set; }

        [RenderOptimizationChart(false), DisplayName("Annual Rolling Returns Chart")]
        public List<LineChartEntry> AnnualRollingReturnsLineChart { get; set; }

        [RenderOptimizationChart(false), DisplayName("1 Year Average 1 month Rolling Returns")]
        public double Avg1MRollingReturns1Y { get; set; }

        [RenderOptimizationChart(false), DisplayName("3 Year Average 1 month Rolling Returns")]
        public double Avg1MRollingReturns3Y { get; set; }

        [RenderOptimizationChart(false), DisplayName("5 Year Average 1 month Rolling Returns")]
        public double Avg1MRollingReturns5Y { get; set; }

        [RenderOptimizationChart(true), DisplayName("Diamond MAR")]
        public double DiamondMAR { get; set; }

        [RenderOptimizationChart(true), DisplayName("RAR% (Regressed Annual Returns)")]
        public double RARPer { get; set; }

        [RenderOptimizationChart(false), DisplayName("Length Adjusted Average Maximum Drawdown")]
        public double LengthAdjustedAvgMaxDD { get; set; }

        [RenderOptimizationChart(true), DisplayName("R³ (RRRR - Robust Risk/Reward Ratio)")]
        public double RRRR { get; set; }


        /// <summary>
        /// The drawdowns found in the P&amp;L curve. It is private and is used only to derive the
        /// longest, maximum and average drawdown values.
        /// </summary>
        private List<DrawDown> DrawDownsList { get; set; }

        #endregion



        #region Sharpe and Sortino Ratios
        [RenderOptimizationChart(false), DisplayName("Modified Sharpe Ratio")]
        public double ModifiedSharpeRatio { get; set; }

        [RenderOptimizationChart(false), DisplayName("Closed Trades")]
        public USTreasuryDailyYieldRates USTreasuryYieldRates { get; set; }

        [RenderOptimizationChart(false), DisplayName("CTG Sharpe Ratio (Compound Trade Growth Sharpe)")]
        public double CTGSharpeRatio { get; set; }

        [RenderOptimizationChart(false), DisplayName("Per Trade Sharpe Ratio")]
        public double PerTradeSharpeRatio { get; set; }

        [RenderOptimizationChart(false), DisplayName("Monthly Sharpe Ratio")]
        public double MonthlySharpeRatio { get; set; }

        [RenderOptimizationChart(false), DisplayName("Annual Sharpe Ratio")]
        public double AnnualSharpeRatio { get; set; }

        [RenderOptimizationChart(false), DisplayName("CAGR Sharpe Ratio")]
        public double CAGRSharpeRatio { get; set; }

        [RenderOptimizationChart(false), DisplayName("Diamond Rolling Sharpe Ratio (1 month rolling 1 year)")]
        public double Diamond1MRolling1YSharpeRatio { get; set; }

        [RenderOptimizationChart(false), DisplayName("Diamond Annual Sharpe Ratio")]
        public double DiamondAnnualSharpeRatio { get; set; }

        [RenderOptimizationChart(true), DisplayName("Robust Sharpe Ratio")]
        public double RobustSharpeRatio { get; set; }

        [RenderOptimizationChart(false), DisplayName("Daily Geometric Sharpe Ratio")]
        public double DailyGeometricSharpeRatio { get; set; }

        [RenderOptimizationChart(false), DisplayName("Monthly Sortino Ratio")]
        public double MonthlySortinoRatio { get; set; }

        [RenderOptimizationChart(false), DisplayName("Annual Sortino Ratio")]
        public double AnnualSortinoRatio { get; set; }

        #endregion

        /// <summary>
        /// Passed to the treasury rate request, both in SetDefaultValues and in the constructor.
        /// </summary>
        public LogMessenger Log { get; set; }

        /// <summary>
        /// Leaves every property at its CLR default, so list properties are null here rather than
        /// empty as in the other constructor.
        /// </summary>
        public BacktestAnalysisResult() { }

        /// <summary>
        /// Runs the whole analysis eagerly. It can block on the UI dispatcher and on a network
        /// request, and it needs Application.Current to exist once there are trades with P&amp;L
        /// data.
        /// </summary>
        public BacktestAnalysisResult(List<BacktesterTrade> closedTrades, decimal initialBalance, LogMessenger log)
        {
            // Set before SetDefaultValues because that method passes Log to the treasury rate
            // request.
            Log = log;

            // Defaults go in first so that an empty trade list, or a P&L chart with no points,
            // still yields empty lists and zeros rather than nulls.
            SetDefaultValues();

            // The Where runs before the emptiness check below, so closedTrades itself must not be
            // null.
            ClosedTrades = closedTrades.Where(x => x.State != TradeStates.Canceled).ToList();

            if (this.ClosedTrades != null && this.ClosedTrades.Any())
            {
                // --- PL Chart ---
                this.PLData = BacktestAnalysis.Returns.PLChart(this.ClosedTrades, initialBalance);

                // If the P&L chart has no points, every metric below keeps its default, although
                // ClosedTrades is still set.
                if (this.PLData.Any())
                {
                    // --- Trade Returns Per Trade Size ---
                    this.GroupedTradeReturns = BacktestAnalysis.Returns.GroupedTradeReturns(this.ClosedTrades);

                    // --- Linear Regression of the PL Chart ---
                    this.PLDataLinearRegression = BacktestAnalysis.ChartAnalysis.LinearRegression(this.PLData);

                    // --- Drawdowns ---
                    this.DrawDownsList = BacktestAnalysis.DrawDown.DrawdownsList(this.PLData);
                    // Max, Min and Average throw on an empty sequence, so this guard keeps a curve
                    // without drawdowns at the zero defaults.
                    if (this.DrawDownsList.Any())
                    {
                        // The longest drawdown and the deepest one are chosen independently, so
                        // they can come from different drawdown periods.
                        LongestDrawDown = this.DrawDownsList.Max(x => x.Lenght);
                        LongestDrawDownDays = LongestDrawDown.Days;

                        // The lowest percentage is taken as the maximum drawdown, so deeper
                        // drawdowns are more negative numbers. Diamond MAR and the length-adjusted
                        // figure negate these values to make them positive.
                        MaxDrawDownPercentage = this.DrawDownsList.Min(x => x.Percentage);
                        MaxDrawDownAmount = this.DrawDownsList.Max(x => x.Amount);
                        // Ascending order on a negative percentage puts the deepest drawdowns
                        // first, so the averages below cover at most the five worst, or fewer if
                        // the list is shorter.
                        var worstDrawDowns = this.DrawDownsList.OrderBy(x => x.Percentage).Take(5).ToList();
                        AvgDrawDownPercentage = worstDrawDowns.Average(x => x.Percentage);
                        AvgDrawDownAmount = worstDrawDowns.Average(x => x.Amount);
                        // TimeSpan has no Average, so the tick counts are averaged as a double and
                        // cast back to long. For example, lengths of 10 and 20 days average to 15
                        // days.
                        AvgDrawDownLength = new TimeSpan((long)worstDrawDowns.Select(x => x.Lenght.Ticks).Average());
                    }

                    // --- Compound Trade Growth ---
                    this.CTGPer = BacktestAnalysis.Growth.CTGPer(PLData);
                    // Needs CTGPer from the line above. The R-squared growth value later compares
                    // this estimated curve with the P&L curve.
                    this.EstimatedGrowthChart = BacktestAnalysis.ChartAnalysis.GrowthChart(this.PLData, CTGPer);

                    // --- Starting and Ending Date and Balance ---
                    LineChartEntry startData = this.PLData.First();
                    LineChartEntry endData = this.PLData.Last();
                    // The starting balance is the value passed in, not the first point of the P&L
                    // curve. The ending balance and both dates do come from the curve's first and
                    // last points.
                    this.StartingBalance = initialBalance;
                    this.EndingBalance = (decimal)endData.Value;
                    this.BacktestStartDate = startData.Date;
                    this.BacktestEndDate = endData.Date;

                    // --- Closed P&L ---
                    this.ClosedPLAmt = this.EndingBalance - this.StartingBalance;
                    // Decimal division throws DivideByZeroException when the starting balance is
                    // zero. As a worked case, 10,000 growing to 12,500 gives (2,500 / 10,000) ×
                    // 100 = 25.
                    this.ClosedPLPer = ((this.EndingBalance - this.StartingBalance) / this.StartingBalance) * 100;

                    // --- Drawdowns % ---
                    this.DrawDownsDataPercent = BacktestAnalysis.DrawDown.DrawDownChartPercent(this.PLData);

                    // --- Drawdowns $ ---
                    this.DrawDownsDataAmount = BacktestAnalysis.DrawDown.DrawDownChartAmount(this.PLData);

                    // --- Monthly Returns ---
                    this.MonthlyReturns = BacktestAnalysis.Returns.RollingMonthlyPeriodPercentage(this.PLData, 1);

                    // Invoke runs the delegate on the application dispatcher thread and waits for
                    // it to finish, so MonthlyReturnsColumnChart is assigned before the next step.
                    // It is built from MonthlyReturns, which must already be computed.
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        MonthlyReturnsColumnChart = Common.ReturnsToColumnChart(MonthlyReturns);
                    });

                    // --- Annual Returns ---
                    Application.Current.Dispatcher.Invoke(() => 
                    {
                        // Like the monthly chart, this is built inside a blocking dispatcher call,
                        // and the annual Sharpe, CAGR Sharpe and Sortino ratios read it later.
                        this.AnnualReturnsColumnChart = BacktestAnalysis.Returns.AnualReturns(this.PLData);
                    });
                        

                    // --- E-Ratios ---
                    var maxOpenTradeLength = 0;
                    // Max over an empty sequence throws, so the largest excursion index is
                    // searched only when at least one trade has excursions. Otherwise it stays 0
                    // and no E-ratios are produced. Every trade's TradeAnalysis must be non-null
                    // here.
                    if (this.ClosedTrades.Any(x => x.TradeAnalysis.Excursions.Any()))
                    {
                        // The highest excursion Index over all trades becomes the loop bound in
                        // CalculateERatios.
                        maxOpenTradeLength = this.ClosedTrades.Where(x => x.TradeAnalysis.Excursions.Any()).Max(trade => trade.TradeAnalysis.Excursions.Max(x => x.Index));
                    }
                    this.ERatios = CalculateERatios(maxOpenTradeLength);

                    // --- Average Bars In Market
                    double? AvgBarsInMarket = (from trades
                                              in ClosedTrades
                                              where trades.CloseBarIndex.HasValue &&
                                                    trades.ExecutionBarIndex.HasValue
                                              select trades.CloseBarIndex - trades.ExecutionBarIndex).Average();
                    // Averaging int? values skips nulls and returns null when none remain. That
                    // happens here when no trade has both bar indexes set.
                    if (AvgBarsInMarket.HasValue)
                    {
                        // An average of bar-index differences. For example, trades held 4 and 6
                        // bars give 5.
                        this.AvgTradeLength = AvgBarsInMarket.Value;
                    }
                    else
                    {
                        // -1 marks that no trade had both bar indexes, as distinct from a real
                        // average of zero bars.
                        this.AvgTradeLength = -1;
                    }

                    // --- Trade Legnths ---
                    this.TradeCount = ClosedTrades.Count();
                    // A trade with ClosedPL of exactly zero counts as profitable, so the winning
                    // and losing counts always add up to TradeCount.
                    this.ProfitableTrades = ClosedTrades.Count(x => x.ClosedPL >= 0);
                    this.LosingTrades = ClosedTrades.Count(x => x.ClosedPL < 0);

                    // Guards against dividing by zero. It cannot be false here, because this code
                    // runs only when ClosedTrades has at least one trade.
                    if (this.TradeCount != 0)
                    {
                        // Multiplying by 100.00 makes the division floating-point rather than
                        // integer division. For example, 7 winners of 9 trades gives 77.777…,
                        // rounded to 77.78.
                        this.PercentProfitableTrades = (Math.Round((this.ProfitableTrades * 100.00) / this.TradeCount, 2));
                        this.PercentLosingTrades = Math.Round((this.LosingTrades * 100.00) / this.TradeCount, 2);
                    }

                    // Only trades whose side is Long or Short are counted in these groups, so the
                    // two group counts add up to TradeCount only if every trade has one of those
                    // two sides.
                    this.LongTradeCount = ClosedTrades.Count(x => x.Side == TradeSides.Long);
                    this.LongProfitableTrades = ClosedTrades.Count(x => x.Side == TradeSides.Long && x.ClosedPL >= 0);
                    this.LongLosingTrades = ClosedTrades.Count(x => x.Side == TradeSides.Long && x.ClosedPL < 0);

                    // With no long trades, the long percentages keep their CLR default of zero,
                    // since SetDefaultValues does not reset them.
                    if (this.LongTradeCount != 0)
                    {
                        this.LongPercentProfitableTrades = Math.Round(this.LongProfitableTrades * 100.00 / this.LongTradeCount, 2);
                        this.LongPercentLosingTrades = Math.Round(this.LongLosingTrades * 100.00 / this.LongTradeCount, 2);
                    }

                    this.ShortTradeCount = ClosedTrades.Count(x => x.Side == TradeSides.Short);
                    this.ShortProfitableTrades = ClosedTrades.Count(x => x.Side == TradeSides.Short && x.ClosedPL >= 0);
                    this.ShortLosingTrades = ClosedTrades.Count(x => x.Side == TradeSides.Short && x.ClosedPL < 0);

                    // The same zero-count guard and two-decimal rounding as for long trades,
                    // applied to short trades.
                    if (this.ShortTradeCount != 0)
                    {
                        this.ShortPercentProfitableTrades = Math.Round(this.ShortProfitableTrades * 100.00 / this.ShortTradeCount, 2);
                        this.ShortPercentLosingTrades = Math.Round((this.ShortLosingTrades * 100.00) / this.ShortTradeCount, 2);
                    }

                    // --- Compound Annual Growth Rate ---
                    this.CAGRPer = BacktestAnalysis.Growth.CAGRPer(PLData);

                    // --- Average Monthly Returns ---
                    this.AvgMonthlyReturns = BacktestAnalysis.Returns.AverageMonthlyReturns(this.MonthlyReturns);

                    // --- Monthly Returns Standard Deviation ---
                    this.MonthlyReturnsStandardDeviation = Math.Round(BacktestAnalysis.Mathematical.PopulationStandardDeviation(this.MonthlyReturns.SelectMany(x => x.Months).Where(x => x.Value.HasValue).Select(x => x.Value.Value).ToList()), 2);

                    // --- R-Squared Growth ---
                    this.RSquaredGrowth = BacktestAnalysis.Misc.RSquared(this.PLData, this.EstimatedGrowthChart);

                    // --- Trailing Returns ---
                    this.TrailingReturns1Y = BacktestAnalysis.Returns.TrailingReturns(this.PLData, 1);
                    // The 3- and 5-year trailing returns use the same call with a different year
                    // count. Any behavior for a curve shorter than that span comes from
                    // TrailingReturns.
                    this.TrailingReturns3Y = BacktestAnalysis.Returns.TrailingReturns(this.PLData, 3);
                    this.TrailingReturns5Y = BacktestAnalysis.Returns.TrailingReturns(this.PLData, 5);

                    // --- Average Rolling Returns ---
                    this.Avg1MRollingReturns1Y = BacktestAnalysis.Returns.AverageRollingReturns(PLData, 1, 1);
                    // The year count changes with each label (1, 3, 5), while the last argument
                    // stays 1, matching the one-month rolling window in the display names.
                    this.Avg1MRollingReturns3Y = BacktestAnalysis.Returns.AverageRollingReturns(PLData, 3, 1);
                    this.Avg1MRollingReturns5Y = BacktestAnalysis.Returns.AverageRollingReturns(PLData, 5, 1);

                    // --- Annual Rolling Returns Chart ---
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        // The rolling-returns chart is built inside a blocking dispatcher call,
                        // and the Diamond Sharpe ratios read it later. Right after this block,
                        // Diamond MAR divides CAGR by the negated maximum drawdown, so 12 and -20
                        // give 0.6. The length-adjusted drawdown multiplies the average drawdown
                        // length in years by the negated average drawdown percentage, so 73 days
                        // and -10 give 0.2 × 10 = 2. With no drawdowns, these zero values reach a
                        // double division and produce infinity or NaN rather than an exception.
                        AnnualRollingReturnsLineChart = BacktestAnalysis.Returns.AverageRollingReturnsChart(PLData, 1, 1);
                    });

                    // --- Diamond MAR ---
                    this.DiamondMAR = CAGRPer / -MaxDrawDownPercentage;

                    // --- RAR% (Regressed Annual Returns) ---
                    this.RARPer = BacktestAnalysis.Mathematical.LinearRegressionSlopeOfACurve(PLData);

                    // --- Length Adjusted Avg Max DD ---
                    LengthAdjustedAvgMaxDD = (AvgDrawDownLength.TotalDays / 365) * -AvgDrawDownPercentage;

                    // --- RRRR ---
                    RRRR = RARPer / LengthAdjustedAvgMaxDD;

                    // --- US Treasury Yield Curve ---
                    if (Common.CheckForInternetConnection())
                    {
                        // The request covers the backtest's own start and end dates, which is why
                        // this step must follow the date assignment. If it returns null, every
                        // Sharpe and Sortino ratio keeps its zero default.
                        USTreasuryYieldRates = APIConnector.Quandl.DailyTreasuryYieldRates(BacktestStartDate, BacktestEndDate, Log);
                        // ModifiedSharpeRatio does not take the treasury rates, but it is still
                        // computed only inside this check. The annualized standard deviation and
                        // the Robust Sharpe Ratio that follow this block are computed whether or
                        // not the rates were fetched.
                        if (USTreasuryYieldRates != null)
                        {
                            // --- Modified Sharpe Ratio ---
                            this.ModifiedSharpeRatio = BacktestAnalysis.SharpeRatio.ModifiedSharpeRatio(AvgMonthlyReturns, MonthlyReturnsStandardDeviation);

                            // --- Per Trade Sharpe Ratio ---
                            this.PerTradeSharpeRatio = BacktestAnalysis.SharpeRatio.PerTradeSharpeRatio(this.GroupedTradeReturns, USTreasuryYieldRates);

                            // --- Compund Trade Growth Sharpe Ratio ---
                            this.CTGSharpeRatio = BacktestAnalysis.SharpeRatio.CTGSharpeRatio(CTGPer, GroupedTradeReturns, USTreasuryYieldRates);

                            // These ratios read the monthly and annual column charts, which were
                            // built in earlier dispatcher calls, so they are also computed on the
                            // dispatcher thread and the constructor waits for them.
                            Application.Current.Dispatcher.Invoke(() =>
                            {
                                // --- Rolling Sharpe Ratios ---
                                this.MonthlySharpeRatio = BacktestAnalysis.SharpeRatio.MonthlySharpeRatio(this.MonthlyReturnsColumnChart, USTreasuryYieldRates);
                                this.AnnualSharpeRatio = BacktestAnalysis.SharpeRatio.AnnualSharpeRatio(AnnualReturnsColumnChart, USTreasuryYieldRates);
                                this.CAGRSharpeRatio = BacktestAnalysis.SharpeRatio.CAGRSharpeRatio(CAGRPer, AnnualReturnsColumnChart, USTreasuryYieldRates);
                                // Both Diamond Sharpe ratios take their data from
                                // AnnualRollingReturnsLineChart, and the annual variant also takes
                                // CAGRPer.
                                this.DiamondAnnualSharpeRatio = BacktestAnalysis.SharpeRatio.DiamondAnnualSharpeRatio(CAGRPer, AnnualRollingReturnsLineChart, USTreasuryYieldRates);
                                this.Diamond1MRolling1YSharpeRatio = BacktestAnalysis.SharpeRatio.Diamond1MRolling1YSharpeRatio(AnnualRollingReturnsLineChart, USTreasuryYieldRates);
                                this.DailyGeometricSharpeRatio = BacktestAnalysis.SharpeRatio.DailyGeometricSharpeRatio(CAGRPer, this.MonthlyReturnsColumnChart, USTreasuryYieldRates);

                                // --- Sortino Ratios ---
                                this.AnnualSortinoRatio = BacktestAnalysis.SortinoRatio.AnnualSortinoRatio(AnnualReturnsColumnChart, USTreasuryYieldRates);
                                // Sortino ratios use the same column chart inputs and treasury
                                // rates as the matching Sharpe ratios.
                                this.MonthlySortinoRatio = BacktestAnalysis.SortinoRatio.MonthlySortinoRatio(MonthlyReturnsColumnChart, USTreasuryYieldRates);
                            });
                        }
                    }

                    // --- Annualized Monthly Profits Standard Deviation ---
                    this.AnnualizedMonthlyProfitsStandardDeviation = BacktestAnalysis.Mathematical.AnnualizeMonthlyValue(MonthlyReturnsStandardDeviation);

                    // --- Robust Sharpe Ratio ---
                    RobustSharpeRatio = RARPer / AnnualizedMonthlyProfitsStandardDeviation;


                }


            }
        }

        /// <summary>
        /// Resets every metric the constructor can fill to an empty list, zero, or a default
        /// TimeSpan or DateTime. It does not reset the long and short trade counts or their
        /// percentages, or the E-ratio full and equalized data lists, so those keep CLR defaults
        /// until assigned.
        /// </summary>
        private void SetDefaultValues()
        {
            // Empty lists rather than null let the constructor's Any() checks and any consumer
            // enumerate these collections without a null check.
            PLData = new List<LineChartEntry>();
            GroupedTradeReturns = new List<LineChartEntry>();
            PLDataLinearRegression = new List<LineChartEntry>();
            DrawDownsList = new List<DrawDown>();
            LongestDrawDown = new TimeSpan(0);
            MaxDrawDownPercentage = 0.00;
            MaxDrawDownAmount = 0.00;
            AvgDrawDownPercentage = 0.00;
            AvgDrawDownAmount = 0.00;
            AvgDrawDownLength = new TimeSpan(0);

            CTGPer = 0.00;
            EstimatedGrowthChart = new List<LineChartEntry>();

            StartingBalance = decimal.Zero;
            EndingBalance = decimal.Zero;
            BacktestStartDate = new DateTime();
            BacktestEndDate = new DateTime();
            ClosedPLAmt = decimal.Zero;
            ClosedPLPer = decimal.Zero;

            DrawDownsDataPercent = new List<LineChartEntry>();
            DrawDownsDataAmount = new List<LineChartEntry>();

            MonthlyReturns = new List<BacktestAnalysisIndicators.StrategyYearReturns>();
            MonthlyReturnsColumnChart = new List<ColumnDataPoint>();
            AnnualReturnsColumnChart = new List<ColumnDataPoint>();

            ERatios = new List<BacktestAnalysisIndicators.ERatio>();

            AvgTradeLength = 0.00;
            TradeCount = 0;
            ProfitableTrades = 0;
            LosingTrades = 0;
            PercentProfitableTrades = 0.00;
            PercentLosingTrades = 0.00;

            CAGRPer = 0.00;
            AvgMonthlyReturns = 0.00;
            MonthlyReturnsStandardDeviation = 0.00;
            RSquaredGrowth = 0;
            TrailingReturns1Y = 0;
            TrailingReturns3Y = 0;
            TrailingReturns5Y = 0;
            Avg1MRollingReturns1Y = 0;
            Avg1MRollingReturns3Y = 0;
            Avg1MRollingReturns5Y = 0;
            AnnualRollingReturnsLineChart = new List<LineChartEntry>();
            DiamondMAR = 0;
            RARPer = 0;
            LengthAdjustedAvgMaxDD = 0;
            RRRR = 0;

            // Runs before any dates are assigned, so both dates passed here are DateTime's default
            // value. When the internet check passes and rates are returned, the constructor
            // fetches again for the real backtest period; otherwise it leaves USTreasuryYieldRates
            // as set here, or null when that fetch returns null.
            USTreasuryYieldRates = APIConnector.Quandl.DailyTreasuryYieldRates(BacktestStartDate, BacktestEndDate, Log);

            ModifiedSharpeRatio = 0;
            PerTradeSharpeRatio = 0;
            CTGSharpeRatio = 0;
            MonthlySharpeRatio = 0;
            AnnualSharpeRatio = 0;
            CAGRSharpeRatio = 0;
            DiamondAnnualSharpeRatio = 0;
            Diamond1MRolling1YSharpeRatio = 0;
            DailyGeometricSharpeRatio = 0;
            AnnualSortinoRatio = 0;
            MonthlySortinoRatio = 0;

            AnnualizedMonthlyProfitsStandardDeviation = 0;

            RobustSharpeRatio = 0;
        }

        /// <summary>
        /// Builds one E-ratio per bar index from 0 up to one less than excursionsCount. At each
        /// index it compares the average favorable excursion with the average adverse excursion
        /// across trades, each scaled by the trade's ATR on entry.
        /// </summary>
        private List<BacktestAnalysisIndicators.ERatio> CalculateERatios(int excursionsCount)
        {
            List<BacktestAnalysisIndicators.ERatio> eRatios = new List<BacktestAnalysisIndicators.ERatio>();

            // The bound is the highest excursion Index found in the constructor, and the
            // comparison is strict, so the index equal to that bound gets no E-ratio.
            for (int i = 0; i < excursionsCount; i++)
            {
                List<double> mfuList = new List<double>();
                List<double> mfdList = new List<double>();

                // Every closed trade is scanned at every index, so the work grows with the index
                // count times the trade count.
                foreach (var trade in ClosedTrades)
                {
                    // Trades with fewer excursions than the current index are skipped. A trade
                    // that passes still contributes only if it has an excursion whose Index equals
                    // i.
                    if (trade.TradeAnalysis.Excursions.Count >= i)
                    {
                        // SingleOrDefault returns null when no excursion has this index, and it
                        // throws if one trade has two excursions with the same index.
                        TradeExcursions excursion = trade.TradeAnalysis.Excursions.SingleOrDefault(x => x.Index == i);
                        if (excursion != null)
                        {
                            // Dividing by ATROnEntry expresses each excursion in ATR units so that
                            // trades of different volatility can be averaged. The .Value throws if
                            // a contributing trade has no ATR on entry.
                            mfuList.Add(excursion.MFE / trade.TradeAnalysis.ATROnEntry.Value);
                            mfdList.Add(excursion.MAE / trade.TradeAnalysis.ATROnEntry.Value);
                        }
                    }
                }

                // If no trade contributed at this index, both lists are empty and 0.0 / 0
                // evaluates to NaN rather than throwing, so that index gets a NaN ratio.
                double averageUpSideSum = mfuList.Sum() / mfuList.Count();
                double averageDownSideSum = mfdList.Sum() / mfdList.Count();

                double averageUpSide = averageUpSideSum / 1;
                // The downside average is negated before it becomes the divisor. For example, an
                // upside average of 1.0 and a downside average of -0.5 give 1.0 / 0.5 = 2.0.
                double averageDownSide = (averageDownSideSum / 1) * (-1);
                double eRatio = (averageUpSide / averageDownSide);

                // The first constructor argument is i + 1, so entries are numbered from 1. The
                // last argument is how many trades contributed at this index.
                eRatios.Add(new BacktestAnalysisIndicators.ERatio(i + 1, eRatio, mfuList.Count));
            }

            // Returns an empty list when excursionsCount is zero or less.
            return eRatios;
        }
    }
}
