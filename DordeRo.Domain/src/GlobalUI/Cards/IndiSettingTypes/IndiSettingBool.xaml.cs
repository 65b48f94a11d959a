/*
 * Edits a yes/no indicator setting through the IIndiSetting contract using two radio buttons.
 * SetName labels the card and joins both buttons into one radio group, SetValue checks the
 * matching button, and GetValue reads the checked state back as a boxed bool.
 */
using DordeRo.Domain.Inheritance;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DordeRo.Domain.GlobalUI.Cards.IndiSettingTypes
{
    /// <summary>
    /// Interaction logic for IndiSettingBool.xaml
    /// </summary>
    public partial class IndiSettingBool : UserControl, IIndiSetting
    {
        public IndiSettingBool()
        {
            InitializeComponent();
        }

        public object GetValue()
        {
            // IsChecked is a nullable bool, so HasValue guards the indeterminate state. With
            // neither button checked, the method falls through to false.
            if (this.RbTrue.IsChecked.HasValue && this.RbTrue.IsChecked.Value)
            {
                return true;
            }
            else if (this.RbFalse.IsChecked.HasValue && this.RbFalse.IsChecked.Value)
            {
                return false;
            }
            return false;
        }

        public void SetValue(object val)
        {
            // A value that is not a bool is ignored, and the current selection stays as it was.
            if(val is bool boolean)
            {
                if (boolean)
                {
                    this.RbTrue.IsChecked = true;
                }
                else
                {
                    this.RbFalse.IsChecked = true;
                }
            }
        }

        public void SetName(string name)
        {
            this.LblName.Text = name;
            this.RbTrue.GroupName = name;
            this.RbFalse.GroupName = name;
        }

        private void Numeric_OnPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            var regex = new System.Text.RegularExpressions.Regex("[^0-9.-]+");
            e.Handled = regex.IsMatch(e.Text);
        }
    }
}
