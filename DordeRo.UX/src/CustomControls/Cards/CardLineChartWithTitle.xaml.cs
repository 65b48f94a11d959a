/*
 * Card control that shows a line chart with an optional heading; Initialize sets the heading only
 * when a title is given and passes the data series to the embedded chart.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using DordeRo.Domain.Data;
using DordeRo.UX.Helpers;

namespace DordeRo.UX.CustomControls.Cards
{
    /// <summary>
    /// Interakční logika pro CardLineChartWithTitle.xaml
    /// </summary>
    public partial class CardLineChartWithTitle : UserControl
    {
        public CardLineChartWithTitle()
        {
            InitializeComponent();
        }

        public void Initialize(string title, List<LineChartEntryXY> data)
        {
            InitializeComponent();

            // A null or empty title leaves the label as it is, so the chart shows without a
            // heading.
            if (!string.IsNullOrEmpty(title)) {
                LblTitle.Text = title;
                LblTitle.Visibility = System.Windows.Visibility.Visible;
            }

            Chart.Initialize(data);
        }
    }
}
