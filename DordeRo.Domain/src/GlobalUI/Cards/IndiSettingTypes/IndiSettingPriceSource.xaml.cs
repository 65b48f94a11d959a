/*
 * Edits which bar price feeds an indicator, using one radio button each for Open, Close, High and
 * Low. SetName labels the card and puts all four buttons in a group named after the setting.
 * SetValue checks the button for a PriceSource value, and GetValue returns the value of the first
 * checked button.
 */
using DordeRo.Domain.Enums;
using DordeRo.Domain.Inheritance;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DordeRo.Domain.GlobalUI.Cards.IndiSettingTypes
{
    /// <summary>
    /// Interaction logic for IndiSettingPriceSource.xaml
    /// </summary>
    public partial class IndiSettingPriceSource : UserControl, IIndiSetting
    {
        public IndiSettingPriceSource()
        {
            InitializeComponent();
        }

        public object GetValue()
        {
            // Checked buttons are tested in the order Open, Close, High, Low. With none checked,
            // the method defaults to Close, the same value its own button gives.
            if (this.RbOpen.IsChecked.HasValue && this.RbOpen.IsChecked.Value)
            {
                return PriceSource.Open;
            }
            else if (this.RbClose.IsChecked.HasValue && this.RbClose.IsChecked.Value)
            {
                return PriceSource.Close;
            }
            else if (this.RbHigh.IsChecked.HasValue && this.RbHigh.IsChecked.Value)
            {
                return PriceSource.High;
            }
            else if (this.RbLow.IsChecked.HasValue && this.RbLow.IsChecked.Value)
            {
                return PriceSource.Low;
            }
            return PriceSource.Close;
        }

        public void SetName(string name)
        {
            this.LblName.Text = name;
            // Using the setting's name as GroupName makes checking one button clear the other
            // three, without touching buttons of settings named differently.
            this.RbOpen.GroupName = name;
            this.RbClose.GroupName = name;
            this.RbHigh.GroupName = name;
            this.RbLow.GroupName = name;
        }

        public void SetValue(object val)
        {
            if(val is PriceSource priceSource)
            {
                // A PriceSource value outside these four cases matches no branch, so the previous
                // selection stays.
                switch (priceSource)
                {
                    case PriceSource.Open:
                        this.RbOpen.IsChecked = true;
                        break;

                    case PriceSource.High:
                        this.RbHigh.IsChecked = true;
                        break;

                    case PriceSource.Low:
                        this.RbLow.IsChecked = true;
                        break;

                    case PriceSource.Close:
                        this.RbClose.IsChecked = true;
                        break;
                }
            }
        }

        private void Numeric_OnPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            var regex = new System.Text.RegularExpressions.Regex("[^0-9.-]+");
            e.Handled = regex.IsMatch(e.Text);
        }
    }
}
