/*
 * Shows the results of an optimizer run: a combo box lists each tested run, and a list holds one
 * line chart per numeric analysis metric marked for charting, plotting the metric against the
 * tested parameter value. Initialize must run before any selection, since the selection handler
 * reads the Optimizer it stores. Picking a run fills the detailed results view with that run's
 * portfolio and log.
 */
using DordeRo.Domain.Data;
using DordeRo.Domain.Inheritance;
using DordeRo.Domain.StrategyExecution;
using DordeRo.UX.CustomControls.Cards;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace DordeRo.UX.Views
{
    /// <summary>
    /// Interaction logic for ViewBacktesterOptimizerResults.xaml
    /// </summary>
    public partial class ViewBacktesterOptimizerResults : UserControl
    {
        public BacktesterOptimizer Optimizer { get; set; } = null;
        public ViewBacktesterOptimizerResults()
        {
            MinWidth = 1000;
            MaxWidth = 4000;
            InitializeComponent();
        }

        public void Initialize(BacktesterOptimizer optimizer, List<BacktesterOptimizerResults> results)
        {
            Optimizer = optimizer;

            CbxTest.ItemsSource = results;
            CbxTest.DisplayMemberPath = "DisplayName";

            List<BacktesterOptimizerResultChartData> chartDatas = new List<BacktesterOptimizerResultChartData>();
            // Metric properties are read from the first result's Analysis type, so results must
            // hold at least one entry. Only properties typed exactly double or int qualify.
            IEnumerable<PropertyInfo> properties = results[0].Analysis.GetType().GetProperties().Where(x => x.PropertyType == typeof(double) || x.PropertyType == typeof(int));
            foreach (PropertyInfo property in properties)
            {
                string displayName = string.Empty;
                IEnumerable<Attribute> attributes = property.GetCustomAttributes();
                bool renderChart = false;
                // If an attribute kind appears more than once, the last one read wins; without a
                // DisplayName attribute the name stays empty.
                foreach (System.Attribute attr in attributes)
                {
                    if (attr is DisplayNameAttribute)
                    {
                        DisplayNameAttribute testAttribute = (DisplayNameAttribute)attr;
                        displayName = testAttribute.DisplayName;
                    }

                    if (attr is RenderOptimizationChartAttribute)
                    {
                        RenderOptimizationChartAttribute testAttribute = (RenderOptimizationChartAttribute)attr;
                        renderChart = testAttribute.RenderChart;
                    }
                }

                // Properties lacking the chart attribute, or with RenderChart false, get no chart.
                if (!renderChart)
                {
                    continue;
                }

                List<LineChartEntryXY> chartData = new List<LineChartEntryXY>();
                foreach (BacktesterOptimizerResults result in results)
                {
                    double value = 0;
                    if (property.PropertyType == typeof(double))
                    {
                        value = (double)property.GetValue(result.Analysis);
                    }

                    if (property.PropertyType == typeof(int))
                    {
                        // A boxed int must be unboxed as int before widening to double, since
                        // unboxing it straight to double would throw.
                        value = (int)property.GetValue(result.Analysis);
                    }

                    // Points follow the order of results, so PropertyValue 10, 20, 30 with metric
                    // 1.5, 2.0, 1.8 gives (10, 1.5), (20, 2.0), (30, 1.8).
                    chartData.Add(new LineChartEntryXY(result.PropertyValue, value));
                }
                BacktesterOptimizerResultChartData refinedChartData = new BacktesterOptimizerResultChartData(property.Name, displayName, chartData);
                chartDatas.Add(refinedChartData);


                CardLineChartWithTitle ch = new CardLineChartWithTitle();
                ch.Initialize(refinedChartData.PropertyName, refinedChartData.ChartData);
                ch.Margin = new Thickness(10);
                Charts.Items.Add(ch);
            }
        }

        private void CbxTest_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            BacktesterOptimizerResults result = CbxTest.SelectedValue as BacktesterOptimizerResults;

            // Account size and strategies come from the optimizer's settings, while portfolio and
            // log come from the chosen run.
            ViewDetailedResults.Initialize(Optimizer.Settings.InitialAccountSize, Optimizer.Settings.Strategies, result, result.SettingsUsed.Portfolio, result.SettingsUsed.Log);
        }
    }
}
