/*
 * Maps CSV columns to the fields of a breadth indicator import (date, optional time, above, inside
 * and below) inside the Slide1_Config step that owns this view. RepopulateColumns binds the column
 * list to every field combo box and clears the selections. The selection and time-checkbox
 * handlers then re-check IsNextEnabled and switch the parent's Next button to match.
 * CollectSettings reads the chosen column indexes together with the parent's file path, delimiter
 * and timezone to build the settings object.
 */
using DordeRo.Domain.Data;
using DordeRo.Domain.Helpers;
using DordeRo.Domain.Inheritance;
using DordeRo.UX.Domain.Inheritance;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace DordeRo.UX.CustomControls.Wizards.ImportIndicator.Views
{
    /// <summary>
    /// Interaction logic for ViewBreadth.xaml
    /// </summary>
    public partial class ViewBreadth : UserControl, IIndicatorImportSlideView
    {
        #region Private Class Properties

        /// <summary>
        /// Hides UserControl.Parent with the owning config step, whose Next button, file path,
        /// delimiter and timezone selectors this view reads.
        /// </summary>
        internal new Slide1_Config Parent { get; set; }

        #endregion

        public ViewBreadth(Slide1_Config parent)
        {
            InitializeComponent();
            Parent = parent;
        }

        #region Public Methods

        public void RepopulateColumns(List<CsvColumn> cols, List<CsvColumn> colsWithNone)
        {            
            CbxDate.ItemsSource = cols;
            CbxTime.ItemsSource = cols;

            CbxAbove.ItemsSource = cols;
            CbxInside.ItemsSource = cols;
            CbxBelow.ItemsSource = cols;            

            // A selection yields the column's ColIndex, which CollectSettings reads as int?, while
            // the drop-down shows DisplayName.
            CbxDate.SelectedValuePath = "ColIndex";
            CbxTime.SelectedValuePath = "ColIndex";

            CbxAbove.SelectedValuePath = "ColIndex";
            CbxInside.SelectedValuePath = "ColIndex";
            CbxBelow.SelectedValuePath = "ColIndex";

            CbxDate.DisplayMemberPath = "DisplayName";
            CbxTime.DisplayMemberPath = "DisplayName";

            CbxAbove.DisplayMemberPath = "DisplayName";
            CbxInside.DisplayMemberPath = "DisplayName";
            CbxBelow.DisplayMemberPath = "DisplayName";

            // Clearing every selection makes IsNextEnabled false, so Next stays disabled until the
            // required columns are picked again.
            CbxDate.SelectedIndex = -1;
            CbxTime.SelectedIndex = -1;

            CbxAbove.SelectedIndex = -1;
            CbxInside.SelectedIndex = -1;
            CbxBelow.SelectedIndex = -1;

            TryEnableParentNext();
            PanelFieldAssignment.IsEnabled = true;
        }

        public bool IsNextEnabled()
        {
            // The time column only counts when the checkbox is checked; for example, with the box
            // unchecked and date, above, inside and below chosen, this returns true even if
            // CbxTime is empty.
            if ((!CkbTimeEnabled.IsChecked.HasValue || !CkbTimeEnabled.IsChecked.Value || (CkbTimeEnabled.IsChecked.Value && CbxTime.SelectedIndex > -1)) &&
                 CbxDate.SelectedIndex > -1 && CbxAbove.SelectedIndex > -1 && CbxInside.SelectedIndex > -1 && CbxBelow.SelectedIndex > -1)
            {
                return true;
            }           
            return false;
        }
        #endregion


        #region Events
        private void Cbx_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            TryEnableParentNext();
        }

        private void CkbTimeEnabled_OnChecked(object sender, RoutedEventArgs e)
        {
            TryEnableParentNext();
        }

        #endregion


        #region Private Methods
        private void TryEnableParentNext()
        {          
            // Disable first so that Next is off whenever any required selection is missing.
            Parent.BtnNext.IsEnabled = false;
            if (IsNextEnabled())
            {                
                Parent.BtnNext.IsEnabled = true; 
            }            
        }
        #endregion


        public IndicatorImportSettings CollectSettings()
        {
            var timeEnabled = CkbTimeEnabled.IsChecked.HasValue && CkbTimeEnabled.IsChecked.Value;

            var dateIndex = CbxDate.SelectedValue as int?;
            var timeIndex = CbxTime.SelectedValue as int?;

            var aboveIndex = CbxAbove.SelectedValue as int?;
            var insideIndex = CbxInside.SelectedValue as int?;
            var belowIndex = CbxBelow.SelectedValue as int?;            


            // Time is not required here: a missing time column becomes -1 below, and a missing
            // required column or an empty file path returns null.
            if (dateIndex != null && aboveIndex != null && insideIndex != null && belowIndex != null && !string.IsNullOrEmpty(Parent.SelectedFilePath))
            {
                if (timeIndex == null) { timeIndex = -1; }

                // An indeterminate headers checkbox becomes false, so that IsChecked.Value below
                // does not throw.
                if (CkbHeadersRow.IsChecked == null) { CkbHeadersRow.IsChecked = false; }

                // The delimiter and timezone items carry their values in Tag as a char and an int,
                // and these casts throw if no item is selected or the Tag holds another type.
                ComboBoxItem delim = (ComboBoxItem)Parent.CbxDelimiter.SelectedItem;
                Char delimChar = (Char)delim.Tag;

                ComboBoxItem tmz = (ComboBoxItem)Parent.CbxTimezone.SelectedItem;
                int tmzValue = (int)tmz.Tag;

                var result = new IndicatorImportBreadthSettings(tmzValue, Parent.SelectedFilePath, delimChar,
                    CkbHeadersRow.IsChecked.Value, timeEnabled, dateIndex.Value, timeIndex.Value, aboveIndex.Value, insideIndex.Value, belowIndex.Value);                        

                return result;
            }
            else
            {
                return null;
            }
        }

        

        
    }
}
