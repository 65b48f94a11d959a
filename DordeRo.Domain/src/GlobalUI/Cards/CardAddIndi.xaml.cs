/*
 * Provides a card for picking a technical indicator, editing its settings and adding it to a price
 * chart. The constructor fills the auto-complete box with the supported indicators, sorted by
 * name. Selecting one rebuilds the settings list with one editor per declared setting, filled from
 * the indicator's current values. The add button writes the editor values back into the
 * indicator's settings by position and passes the indicator to the chart, so the editors must stay
 * in the same order as the settings they were built from.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using DordeRo.Domain.Inheritance;
using DordeRo.Domain.Enums;
using System.Windows;
using DordeRo.Domain.Analysis.TechnicalAnalysis;
using DordeRo.Domain.Analysis.TechnicalAnalysis.TAIndicators;
using DordeRo.Domain.GlobalUI.Cards.IndiSettingTypes;
using System.Windows.Input;
using MaterialDesignThemes.Wpf;

namespace DordeRo.Domain.GlobalUI.Cards
{
    /// <summary>
    /// Interaction logic for CardAddIndi.xaml
    /// </summary>
    public partial class CardAddIndi : UserControl
    {
        public CardPriceChart Chart { get; set; }
        /// <summary>
        /// Matches case-insensitively anywhere in the indicator name, so typing "rs" keeps an item
        /// named "RSI".
        /// </summary>
        public AutoCompleteFilterPredicate<object> SearchFilter => (searchText, obj) => (obj as IndicatorContainer).Name.ToLower().Contains(searchText.ToLower());


        public CardAddIndi(CardPriceChart chart)
        {
            this.InitializeComponent();
            this.Chart = chart;
            // Removes any items placed in the list by the XAML, so the list starts empty until an
            // indicator is selected.
            this.IndiSettings.Items.Clear();
            this.AutoCompleteIndi.ItemsSource = TA.GetSupportedIndis().OrderBy(x => x.Name);
            this.AutoCompleteIndi.ValueMemberPath = "Name";
            this.AutoCompleteIndi.ItemFilter = SearchFilter;
        }

        private void AutoCompleteIndi_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if(AutoCompleteIndi.SelectedItem != null)
            {
                var indi = AutoCompleteIndi.SelectedItem as IndicatorContainer;
                IndiSettings.Items.Clear();
                // Maps each declared setting type to a factory that builds the matching editor,
                // names it, seeds its value and appends it; only these five types have editors.
                var actions = new Dictionary<Type, Action<string, object>>()
                {
                    { typeof(double), (name, val) => {
                        var ctrl = new IndiSettingDouble();
                        ctrl.SetName(name);
                        ctrl.SetValue(val);
                        IndiSettings.Items.Add(ctrl);
                    } },
                    { typeof(PriceSource), (name, val) => {
                        var ctrl = new IndiSettingPriceSource();
                        ctrl.SetName(name);
                        ctrl.SetValue(val);
                        IndiSettings.Items.Add(ctrl);
                    } },
                    { typeof(int), (name, val) => {
                        var ctrl = new IndiSettingInt();
                        ctrl.SetName(name);
                        ctrl.SetValue(val);
                        IndiSettings.Items.Add(ctrl);
                    } },
                    { typeof(bool), (name, val) => {
                        var ctrl = new IndiSettingBool();
                        ctrl.SetName(name);
                        ctrl.SetValue(val);
                        IndiSettings.Items.Add(ctrl);
                    } },
                    { typeof(MATypes), (name, val) => {
                        var ctrl = new IndiSettingMAType();
                        ctrl.SetName(name);
                        ctrl.SetValue(val);
                        IndiSettings.Items.Add(ctrl);
                    } }
                };
                // The index walks indi.Indicator.Settings in step with the declared settings; if
                // Settings has fewer entries, the failed read is swallowed and the editor receives
                // null.
                int i = 0;
                foreach (var setting in indi.IndicatorSettings)
                {
                    object dummy = null;
                    try
                    {
                        dummy = indi.Indicator.Settings[i++];
                    } catch { }
                    actions[setting.Value](setting.Key, dummy);
                }
            }
        }

        private void AutoCompleteIndi_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            // Takes the text box inside the auto-complete box's template; when exactly one
            // character is selected, Select(1, 0) collapses the selection to a caret after the
            // first character.
            var textBox = (TextBox)AutoCompleteIndi.Template.FindName("PART_EditableTextBox", AutoCompleteIndi);
            if (textBox != null)
            {
                if (textBox.SelectionLength == 1)
                {
                    textBox.Select(textBox.SelectionLength, 0);
                }
            }
        }

        private void BtnAddIndi_Click(object sender, RoutedEventArgs e)
        {
            var indi = AutoCompleteIndi.SelectedItem as IndicatorContainer;
            if (indi == null)
            {
                return;
            }
            var i = 0;
            // Position i pairs each editor with the setting it was built from, relying on the
            // order set by the selection handler.
            foreach(IIndiSetting setting in IndiSettings.Items)
            {
                indi.Indicator.Settings[i] = setting.GetValue();
                i++;
            }

            // The same indicator instance held by the selected container is handed to the chart,
            // so its settings are changed in place.
            this.Chart.AddIndicator(indi.Indicator);
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            
        }
    }
}
