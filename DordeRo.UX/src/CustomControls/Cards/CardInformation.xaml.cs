using MaterialDesignThemes.Wpf;
using System;
using System.Windows;
using System.Windows.Controls;

namespace DordeRo.UX.CustomControls.Cards
{
    public partial class CardInformation : UserControl
    {
        /// <summary>
        /// Creates a new information card
        /// </summary>
        /// <param name="info">info to display</param>
        /// <param name="okCallback">action to run when OK is clicked</param>
        public CardInformation(string info, Action okCallback = null)
        {
            InitializeComponent();
            this.LblInfo.Text = info;
            // A null callback is allowed; clicking OK then only closes the dialog.
            this.OkCB = okCallback;
        }

        /// <summary>
        /// Gets and Sets the call back
        /// </summary>
        internal Action OkCB { get; set; }

        /// <summary>
        /// Command To execute when clicking the OK button
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnOk_OnClick(object sender, RoutedEventArgs e)
        {
            // The callback can be replaced or cleared through OkCB after construction, so it is
            // checked on every click.
            if (this.OkCB != null)
            {
                this.OkCB();
            }
        }
    }
}
