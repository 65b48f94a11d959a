/*
 * Lets the user pick an e-ratio length with a slider and passes it to the embedded e-ratio chart.
 * Initialize must run first, because it stores the analysis, bounds the slider from 1 to the
 * number of e-ratio entries, seeds it with the average trade length and builds the chart. After
 * that, each slider move only updates the label and asks the chart to change its length.
 */
using DordeRo.Domain.Analysis;
using System;
using System.Windows;
using System.Windows.Controls;

namespace DordeRo.UX.CustomControls.Cards
{
    /// <summary>
    /// Interaction logic for CardERatio.xaml
    /// </summary>
    public partial class CardERatio : UserControl
    {
        public CardERatio()
        {
            InitializeComponent();
        }

        public void Initialize(BacktestAnalysisResult analysis)
        {
            AnalysisResults = analysis;

            ERatioLengthSlider.TickFrequency = 1;
            ERatioLengthSlider.Minimum = 1;
            ERatioLengthSlider.Maximum = AnalysisResults.ERatios.Count;

            // Convert.ToInt32 rounds rather than truncates, so an average trade length of 4.6
            // starts the slider at 5.
            ERatioLengthSlider.Value = Convert.ToInt32(AnalysisResults.AvgTradeLength);

            LblAvgTradeLength.Text = Convert.ToInt32(AnalysisResults.AvgTradeLength).ToString();
            LblERatioLength.Text = Convert.ToInt32(AnalysisResults.AvgTradeLength).ToString();

            int eRatioLength = (int)ERatioLengthSlider.Value;

            ChartERatio.Initialize(AnalysisResults, eRatioLength, analysis.Log);
        }

        private BacktestAnalysisResult AnalysisResults { get; set; }

        private void ERatioLengthSlider_OnValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The slider has a tick frequency of 1, but its value is still a double, so it is
            // rounded here before reaching the chart.
            int ERatioLength = Convert.ToInt32(ERatioLengthSlider.Value);

            LblERatioLength.Text = ERatioLength.ToString();

            ChartERatio.ChangeERatioLength(ERatioLength);
        }
    }
}
