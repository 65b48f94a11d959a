/*
 * Reads a withdrawal amount, asks the wizard's investor to withdraw it, and writes the outcome
 * onto the wizard's second slide. Next is enabled whenever the amount box is non-empty, and this
 * is rechecked on each text change. Typed non-digit characters are refused. Initialize must run
 * first so that ParentWizard is set.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DordeRo.Domain;
using DordeRo.UX.Helpers;

namespace DordeRo.UX.CustomControls.Wizards.FundsWithdraw
{
    /// <summary>
    /// Interaction logic for Slide1_Config.xaml
    /// </summary>
    public partial class Slide1_Config : UserControl
    {
        private Wizard ParentWizard { get; set; }

        public Slide1_Config()
        {
            InitializeComponent();
        }

        internal void Initialize(Wizard parent)
        {
            ParentWizard = parent;
            TryEnableNext();
        }

        private void BtnNext_OnClick(object sender, RoutedEventArgs e)
        {
            // Cleared first so that an error from an earlier click does not linger after a valid
            // entry.
            LblError.Text = String.Empty;

            string message;

            double amount;
            if (!double.TryParse(TbxAmount.Text, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out amount))
            {
                // Unlike the add-funds slide, a parse failure here is shown to the user instead of
                // being silently ignored.
                LblError.Text = "Please enter a valid amount";
                return;
            }
            
            ParentWizard.Investor.Withdraw(amount, out message);

            var factory = new MainWindowManipulator();

            // Withdraw reports failure through message. Non-empty text goes to Slide2's error
            // label, and an empty message is treated as success.
            if (!string.IsNullOrEmpty(message))
            {
                ParentWizard.Slide2.LblError.Text = message;
            }
            else
            {
                ParentWizard.Slide2.LblInfo.Text = "Funds successfully withdrawn";
            }


        }

        private void TryEnableNext()
        {
            // No date is involved here, so the amount text alone controls the button.
            if (!String.IsNullOrEmpty(TbxAmount.Text))
            {
                BtnNext.IsEnabled = true;
            }
            else
            {
                BtnNext.IsEnabled = false;
            }
        }

        private void TbxAmount_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            TryEnableNext();
        }

        private void NumericValidation(object sender, TextCompositionEventArgs e)
        {
            Regex regex = new Regex(@"[^0-9]+");
            e.Handled = regex.IsMatch(e.Text);
        }
    }
}
