/*
 * Dialog card that shows a header and a message in one of two modes: a single OK button, or Yes/No
 * buttons. The second constructor stores callbacks that the Yes and No click handlers invoke. The
 * first constructor stores no callbacks, so its Yes/No clicks do nothing unless the internal
 * properties are assigned afterwards.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using MaterialDesignThemes.Wpf;
using Brushes = System.Windows.Media.Brushes;

namespace DordeRo.UX.CustomControls.Cards
{
    public partial class CardConfirmation : UserControl
    {
        internal Action YesCB { get; set; }

        internal Action NoCB { get; set; }

        public CardConfirmation(string header, string info, bool showOkBtn)
        {
            InitializeComponent();
            
            TbxHeader.Text = header;
            TbxMsg.Text = info;

            // Without the OK button, Yes and No stay visible, but their callbacks are null until
            // assigned.
            if(!showOkBtn)
                BtnOk.Visibility = Visibility.Collapsed;
            else
            {
                BtnYes.Visibility = Visibility.Collapsed;
                BtnNo.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// noCallback defaults to null, so a No click then does nothing.
        /// </summary>
        public CardConfirmation(string header, string info, Action yesCallback, Action noCallback = null)
        {
            InitializeComponent();

            BtnOk.Visibility = Visibility.Collapsed;

            TbxHeader.Text = header;
            TbxMsg.Text = info;
            YesCB = yesCallback;
            NoCB = noCallback;
        }

        private void BtnNo_OnClick(object sender, RoutedEventArgs e)
        {
            // The null check is what lets either callback be omitted.
            if (NoCB != null)
                NoCB();
        }

        private void BtnYes_OnClick(object sender, RoutedEventArgs e)
        {
            if(YesCB != null)
                YesCB();
        }
    }
}
