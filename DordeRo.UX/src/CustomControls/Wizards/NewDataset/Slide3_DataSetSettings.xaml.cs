/*
 * Collects the dataset settings, writes them into ParentWizard.Settings, and then has Slide4 read
 * the CSV. Initialize fills default values and option lists, then calls TryEnableNext. Every text
 * or selection change reruns TryEnableNext, so Next stays enabled only while the symbol is
 * non-empty, timeframe and currency are chosen, and the numeric fields parse.
 */
using System.Globalization;
using System.Text.RegularExpressions;
using DordeRo.Domain.Enums;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DordeRo.Domain.Helpers;

namespace DordeRo.UX.CustomControls.Wizards.NewDataset
{
    /// <summary>
    /// Interaction logic for Slide3_DataSetSettings.xaml
    /// </summary>
    public partial class Slide3_DataSetSettings : UserControl
    {
        private Wizard ParentWizard { get; set; }
        public Slide3_DataSetSettings()
        {
            InitializeComponent();
        }

        internal void Initialize(Wizard parent)
        {
            ParentWizard = parent;
            TbxFullLotSize.Text = "1";
            TbxPointSize.Text = "0.01";
            TbxPricePerPoint.Text = "0.01";
            TbxLeverage.Text = "1";
            CbxTimeframe.ItemsSource = Common.GetSupportedTimeframesList();
            CbxTimeframe.SelectedValue = Timeframes.m1;
            CbxBaseCurrency.ItemsSource = Common.GetCurrenciesList();
            CbxBaseCurrency.SelectedValue = Currencies.USD;
            CbxTimezone.ItemsSource = Common.GetTimezonesCbxItems();
            // This selects by position, so which timezone it picks depends on the order returned
            // by GetTimezonesCbxItems.
            CbxTimezone.SelectedIndex = 12;

            TryEnableNext();

        }

        private void BtnNext_OnClick(object sender, RoutedEventArgs e)
        {
            // Timezone entries are ComboBoxItems whose Tag must hold a boxed int for the cast
            // below to succeed.
            var tz = (ComboBoxItem) CbxTimezone.SelectedItem;

            var timezone = (int)tz.Tag;

            ParentWizard.Settings.Timezone = timezone;
            ParentWizard.Settings.Symbol = TbxSymbol.Text;
            ParentWizard.Settings.Timeframe = (Timeframes)CbxTimeframe.SelectedValue;
            ParentWizard.Settings.BaseCurrency = (Currencies)CbxBaseCurrency.SelectedValue;
            // Integer fields parse with the current culture, while the point size and price per
            // point parse with the invariant culture. This keeps "0.01" valid whatever the
            // machine's decimal separator is. TryEnableNext uses matching parses, so these calls
            // succeed whenever Next is enabled.
            ParentWizard.Settings.FullLotSize = int.Parse(TbxFullLotSize.Text);
            ParentWizard.Settings.PointSize = decimal.Parse(TbxPointSize.Text, CultureInfo.InvariantCulture);
            ParentWizard.Settings.PricePerPoint = double.Parse(TbxPricePerPoint.Text, CultureInfo.InvariantCulture);
            ParentWizard.Settings.Leverage = int.Parse(TbxLeverage.Text);


            ParentWizard.Slide4.ReadDataCsv();
        }

        private void Tbx_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            TryEnableNext();
        }

        private void TryEnableNext()
        {
            // The numeric fields must parse the same way as in BtnNext_OnClick, so text such as
            // "-" keeps Next disabled.
            if (!string.IsNullOrEmpty(TbxSymbol.Text) &&
                CbxTimeframe.SelectedIndex > -1 &&
                int.TryParse(TbxFullLotSize.Text, out _) &&
                CbxBaseCurrency.SelectedIndex > -1 &&
                decimal.TryParse(TbxPointSize.Text, NumberStyles.Number, CultureInfo.InvariantCulture, out _) &&
                double.TryParse(TbxPricePerPoint.Text, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out _) &&
                int.TryParse(TbxLeverage.Text, out _))
            {
                BtnNext.IsEnabled = true;
            }
            else
            {
                BtnNext.IsEnabled = false;
            }
        }

        private void Cbx_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            TryEnableNext();
        }

        private void TbxInteger_OnPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Only the last character of the incoming text is checked, and any input ending in a
            // non-digit is rejected.
            if (!(char.IsDigit(e.Text, e.Text.Length - 1)))
                e.Handled = true;
        }

        private void TbxDouble_OnPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Rejects input containing any character other than a digit, '.' or '-': "1,5" is
            // blocked by the comma. Sequences like "--" still pass, which is why TryEnableNext
            // parses the full text.
            var regex = new Regex("[^0-9.-]+"); 
            if (regex.IsMatch(e.Text))
                e.Handled = true;
        }
    }
}
