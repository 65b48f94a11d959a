/*
 * Edits an integer indicator setting in a text box, round-tripping the number through its text
 * with SetValue and GetValue.
 */
using DordeRo.Domain.Inheritance;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DordeRo.Domain.GlobalUI.Cards.IndiSettingTypes
{
    /// <summary>
    /// Interaction logic for IndiSettingInt.xaml
    /// </summary>
    public partial class IndiSettingInt : UserControl, IIndiSetting
    {
        public IndiSettingInt()
        {
            InitializeComponent();
        }

        public object GetValue()
        {
            try
            {
                // The preview filter still lets '.' and '-' through. Text like "1.5" or "-"
                // therefore fails Convert.ToInt32 and returns 14, as does empty text or text out
                // of Int32 range.
                return Convert.ToInt32(this.TbxValue.Text);
            }
            catch
            {
                return 14;
            }
        }

        public void SetValue(object val)
        {
            // Only a boxed int is applied, so a long or double value leaves the text unchanged.
            if(val is int integer)
            {
                this.TbxValue.Text = integer.ToString();
            }
        }

        public void SetName(string name)
        {
            this.LblName.Text = name;
        }

        private void Numeric_OnPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            var regex = new System.Text.RegularExpressions.Regex("[^0-9.-]+");
            e.Handled = regex.IsMatch(e.Text);
        }
    }
}
