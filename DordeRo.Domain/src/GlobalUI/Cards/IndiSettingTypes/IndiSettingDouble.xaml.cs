/*
 * Edits a floating-point indicator setting in a text box. SetValue writes the number as text and
 * GetValue parses it back, while a preview filter limits typed characters to digits, dots and
 * minus signs.
 */
using DordeRo.Domain.Inheritance;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace DordeRo.Domain.GlobalUI.Cards.IndiSettingTypes
{
    /// <summary>
    /// Interaction logic for IndiSettingDouble.xaml
    /// </summary>
    public partial class IndiSettingDouble : UserControl, IIndiSetting
    {
        public IndiSettingDouble()
        {
            InitializeComponent();
        }

        public object GetValue()
        {
            try
            {
                return Convert.ToDouble(this.TbxValue.Text);
            }
            catch
            {
                return 3.0;
            }
        }

        public void SetName(string name)
        {
            this.LblName.Text = name;
        }

        public void SetValue(object val)
        {
            if (val is double doub)
            {
                this.TbxValue.Text = doub.ToString();
            }
        }

        private void Numeric_OnPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // IsMatch is true when the typed text holds any character outside 0-9, '.' and '-'.
            // Marking the event handled then drops that input.
            var regex = new System.Text.RegularExpressions.Regex("[^0-9.-]+");
            e.Handled = regex.IsMatch(e.Text);
        }
    }
}
