/*
 * WPF value converter that gives a monthly strategy return cell a background colour string: green
 * for gains, red for losses, shaded by the return's rank.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;
using DordeRo.Domain.Analysis.BacktestAnalysisIndicators;
using DordeRo.Domain.Helpers;
using static DordeRo.Domain.Helpers.Constants;



namespace DordeRo.UX.Domain.Converters
{
    public class ConverterReturnsBackground : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any exception during conversion yields black "#000000" instead of reaching the
            // binding.
            try
            {
                var monthReturn = (value as StrategyMonthReturns);
                if (monthReturn != null)
                {
                    var returns = monthReturn;
                    // Null or zero returns, and values that are not StrategyMonthReturns, get the
                    // grey chart background.
                    if (returns.Value != null && returns.Value !=0)
                    {
                        var maxVisiblePercentage = 100.0;
                        // Rank becomes a negative factor, e.g. rank 50 gives -0.3 * 50 / 100 =
                        // -0.15.
                        var Factor = -0.3 * returns.Rank / maxVisiblePercentage;
                        var Color = (returns.Value > 0) ? Constants.Colors.LightGreen : Constants.Colors.LightRed;
                        var newColor = Common.DarkenColorByFactor(Color, Factor);
                        return newColor.ToString();
                    }
                    else return Constants.Colors.StringChartBackgroundGrey;
                }
                else return Constants.Colors.StringChartBackgroundGrey;

            }
            catch (Exception e) { return "#000000"; }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // One-way binding only; converting back always throws.
            throw new NotSupportedException();
        }
    }
}
