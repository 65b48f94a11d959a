/*
 * Collects a deposit amount and date and passes them to the wizard's investor through AddFunds.
 * The text-change and date-change handlers re-run TryEnableNext, and typed input containing
 * non-digits is refused. Initialize must be called first so that ParentWizard is set before Next
 * is clicked.
 */
using System;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DordeRo.Domain;
using DordeRo.UX.Helpers;

namespace DordeRo.UX.CustomControls.Wizards.FundsAdd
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
            // Reading Value relies on TryEnableNext, which enables Next only once a date has been
            // picked.
            var date = Date.SelectedDate.Value;

            double amount;
            // Uses the invariant culture with thousands separators allowed, so "1,500" parses as
            // 1500. If parsing fails, the handler returns without adding funds or showing any
            // message.
            if (!double.TryParse(TbxAmount.Text, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out amount))
            {
                return;
            }

            ParentWizard.Investor.AddFunds(amount, date);
        }

        private void TryEnableNext()
        {
            if (!String.IsNullOrEmpty(TbxAmount.Text) && Date.SelectedDate.HasValue)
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

        private void Date_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            TryEnableNext();
        }

        private void NumericValidation(object sender, TextCompositionEventArgs e)
        {
            Regex regex = new Regex(@"[^0-9]+");
            // Any non-digit, such as "." or "-", matches and is marked handled, so typed decimal
            // points and signs are rejected.
            e.Handled = regex.IsMatch(e.Text);
        }
    }
}
