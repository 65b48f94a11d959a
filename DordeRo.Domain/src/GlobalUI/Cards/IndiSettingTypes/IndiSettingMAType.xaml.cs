/*
 * Edits a moving-average type setting with one radio button for each of three MATypes values.
 * SetName names the card and groups the buttons under that name, SetValue checks the button for a
 * given MATypes value, and GetValue maps the checked button back.
 */
using DordeRo.Domain.Enums;
using DordeRo.Domain.Inheritance;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DordeRo.Domain.GlobalUI.Cards.IndiSettingTypes
{
    /// <summary>
    /// Interaction logic for IndiSettingMAType.xaml
    /// </summary>
    public partial class IndiSettingMAType : UserControl, IIndiSetting
    {
        public IndiSettingMAType()
        {
            InitializeComponent();
        }

        public object GetValue()
        {
            // Buttons are tested in the order Exponential, Simple, Smooth. When none is checked,
            // or a button is only indeterminate, Simple is returned.
            if (this.RbExp.IsChecked.HasValue && this.RbExp.IsChecked.Value)
            {
                return MATypes.Exponential;
            }
            else if (this.RbSimple.IsChecked.HasValue && this.RbSimple.IsChecked.Value)
            {
                return MATypes.Simple;
            }
            else if (this.RbSmooth.IsChecked.HasValue && this.RbSmooth.IsChecked.Value)
            {
                return MATypes.Smooth;
            }
            return MATypes.Simple;
        }

        public void SetName(string name)
        {
            this.LblName.Text = name;
            // Radio buttons sharing a GroupName are mutually exclusive, so this setting's buttons
            // form one group apart from settings with other names. Two settings given the same
            // name would share a group.
            this.RbExp.GroupName = name;
            this.RbSimple.GroupName = name;
            this.RbSmooth.GroupName = name;
        }

        public void SetValue(object val)
        {
            if (val is MATypes maType)
            {
                // Any MATypes value other than these three checks nothing and keeps the previous
                // selection.
                if (maType == MATypes.Exponential)
                {
                    this.RbExp.IsChecked = true;
                }
                else if (maType == MATypes.Simple)
                {
                    this.RbSimple.IsChecked = true;
                }
                else if (maType == MATypes.Smooth)
                {
                    this.RbSmooth.IsChecked = true;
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
