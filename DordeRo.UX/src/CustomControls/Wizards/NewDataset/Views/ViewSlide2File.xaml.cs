/*
 * Lets the user pick a CSV file and a delimiter, map its columns onto date, time, open, high, low,
 * close, volume and two indicator fields, and turn those choices into import settings. Choosing a
 * file or changing the delimiter re-reads the column list, rebinds every column combo box, clears
 * their selections and guesses matches from header names. Each selection or checkbox change checks
 * again whether the required fields are mapped, and enables or disables the parent slide's Next
 * button to match. CollectSettings reads the mapped column indexes back through SelectedValue and
 * builds CSV settings, or returns null when a required field is missing.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DordeRo.Domain.Data;
using DordeRo.Domain.Helpers;
using DordeRo.Domain.Inheritance;
using DordeRo.UX.Domain.Inheritance;

namespace DordeRo.UX.CustomControls.Wizards.NewDataset.Views
{
    /// <summary>
    /// Interaction logic for ViewSlide2File.xaml
    /// </summary>
    public partial class ViewSlide2File : UserControl, IDataImportSlideView
    {
        /// <summary>
        /// Owning slide, used for its Next button and, through its wizard, for the log passed to
        /// the file dialog.
        /// </summary>
        internal Slide2_Config Parent { get; set; }
        /// <summary>
        /// Full path of the chosen file, empty until the dialog returns a result.
        /// </summary>
        internal string SelectedFilePath { get; set; }

        public ViewSlide2File(Slide2_Config parent)
        {
            InitializeComponent();
            Parent = parent;
            // An empty path makes RepopulateColumns skip all its work, so a call before any file
            // is chosen does nothing.
            SelectedFilePath = string.Empty;
            // Each item's Tag holds the actual delimiter char, which RepopulateColumns and
            // CollectSettings unbox with a (char) cast; Content is only the visible label.
            CbxDelimiter.Items.Add(new ComboBoxItem() { Content = "Tab", Tag = '\t' });
            CbxDelimiter.Items.Add(new ComboBoxItem() { Content = ",", Tag = ',' });
            CbxDelimiter.Items.Add(new ComboBoxItem() { Content = ";", Tag = ';' });
            // Index 1 is the comma item, so comma is the default delimiter.
            CbxDelimiter.SelectedIndex = 1;
        }

        private void BtnChooseFile_OnClick(object sender, RoutedEventArgs e)
        {
            // A null result means no file was chosen, and the previous path and column mapping
            // stay as they were.
            OpenFileDialogResult dialog = FileReader.OpenFileDialog(new[] { "csv" }, Parent.ParentWizard.Log);
            if (dialog != null)
            {
                SelectedFilePath = dialog.FilePath;
                LblFileName.Text = dialog.FileName;
                RepopulateColumns();
            }
        }

        /// <summary>
        /// Reads the columns with the current delimiter and rebuilds all nine column combo boxes,
        /// so every earlier mapping is discarded and guessed again.
        /// </summary>
        private void RepopulateColumns()
        {
            if (!string.IsNullOrEmpty(SelectedFilePath))
            {
                ComboBoxItem cbxItem = (ComboBoxItem)CbxDelimiter.SelectedItem;
                char delimiter = (char)cbxItem.Tag;
                var csvCols = FileReader.GetColumnsCsv(SelectedFilePath, delimiter);
                // ToList makes a separate list, so the NONE entry at index -999 appears only in
                // the two indicator combos and lets the user mark an indicator as absent from the
                // file.
                var csvColsForIndicators = csvCols.ToList();
                csvColsForIndicators.Add(new CsvColumn(-999, "NONE", "This Indicator's val does not exist in CSV"));

                CbxDate.ItemsSource = csvCols;
                CbxTime.ItemsSource = csvCols;
                CbxOpen.ItemsSource = csvCols;
                CbxHigh.ItemsSource = csvCols;
                CbxLow.ItemsSource = csvCols;
                CbxClose.ItemsSource = csvCols;
                CbxVolume.ItemsSource = csvCols;
                CbxLTForceBot.ItemsSource = csvColsForIndicators;
                CbxLTForceTop.ItemsSource = csvColsForIndicators;

                // With this path, SelectedValue yields the column's ColIndex, which
                // CollectSettings reads back as int?.
                CbxDate.SelectedValuePath = "ColIndex";
                CbxTime.SelectedValuePath = "ColIndex";
                CbxOpen.SelectedValuePath = "ColIndex";
                CbxHigh.SelectedValuePath = "ColIndex";
                CbxLow.SelectedValuePath = "ColIndex";
                CbxClose.SelectedValuePath = "ColIndex";
                CbxVolume.SelectedValuePath = "ColIndex";
                CbxLTForceBot.SelectedValuePath = "ColIndex";
                CbxLTForceTop.SelectedValuePath = "ColIndex";

                CbxDate.DisplayMemberPath = "DisplayName";
                CbxTime.DisplayMemberPath = "DisplayName";
                CbxOpen.DisplayMemberPath = "DisplayName";
                CbxHigh.DisplayMemberPath = "DisplayName";
                CbxLow.DisplayMemberPath = "DisplayName";
                CbxClose.DisplayMemberPath = "DisplayName";
                CbxVolume.DisplayMemberPath = "DisplayName";
                CbxLTForceBot.DisplayMemberPath = "DisplayName";
                CbxLTForceTop.DisplayMemberPath = "DisplayName";

                // Clears any selection left from a previous file or delimiter before the name
                // guesses below.
                CbxDate.SelectedIndex = -1;
                CbxTime.SelectedIndex = -1;
                CbxOpen.SelectedIndex = -1;
                CbxHigh.SelectedIndex = -1;
                CbxLow.SelectedIndex = -1;
                CbxClose.SelectedIndex = -1;
                CbxVolume.SelectedIndex = -1;
                CbxLTForceBot.SelectedIndex = -1;
                CbxLTForceTop.SelectedIndex = -1;

                // Each guess takes the first header that contains the word, ignoring case; for
                // example, a single header "DateTime" matches both "date" and "time", so both
                // combos get the same column.
                CsvColumn colDate = csvCols.Where(x => x.DisplayName.ToLower().Contains("date")).FirstOrDefault();
                CsvColumn colTime = csvCols.Where(x => x.DisplayName.ToLower().Contains("time")).FirstOrDefault();
                CsvColumn colOpen = csvCols.Where(x => x.DisplayName.ToLower().Contains("open")).FirstOrDefault();
                CsvColumn colHigh = csvCols.Where(x => x.DisplayName.ToLower().Contains("high")).FirstOrDefault();
                CsvColumn colLow = csvCols.Where(x => x.DisplayName.ToLower().Contains("low")).FirstOrDefault();
                CsvColumn colClose = csvCols.Where(x => x.DisplayName.ToLower().Contains("close")).FirstOrDefault();
                CsvColumn colVolume = csvCols.Where(x => x.DisplayName.ToLower().Contains("volume")).FirstOrDefault();
                CsvColumn colValue = csvCols.Where(x => x.DisplayName.ToLower().Contains("value")).FirstOrDefault();

                // Attempt auto fills
                if (colDate != null)
                {
                    CbxDate.SelectedItem = colDate;
                }
                if (colTime != null)
                {
                    CbxTime.SelectedItem = colTime;
                }
                // A column named with "value" stands in only where no dedicated header exists;
                // with headers Date, Time and Value, the open, high, low, close and volume combos
                // all get Value.
                if (colValue != null && colOpen == null)
                {
                    CbxOpen.SelectedItem = colValue;
                }
                else if (colOpen != null)
                {
                    CbxOpen.SelectedItem = colOpen;
                }
                if (colValue != null && colHigh == null)
                {
                    CbxHigh.SelectedItem = colValue;
                }
                else if (colHigh != null)
                {
                    CbxHigh.SelectedItem = colHigh;
                }
                if (colValue != null && colLow == null)
                {
                    CbxLow.SelectedItem = colValue;
                }
                else if (colLow != null)
                {
                    CbxLow.SelectedItem = colLow;
                }
                if (colValue != null && colClose == null)
                {
                    CbxClose.SelectedItem = colValue;
                }
                else if (colClose != null)
                {
                    CbxClose.SelectedItem = colClose;
                }
                if (colValue != null && colVolume == null)
                {
                    CbxVolume.SelectedItem = colValue;
                }
                else if (colVolume != null)
                {
                    CbxVolume.SelectedItem = colVolume;
                }

                // Checked again after the guesses, because they may already complete every
                // required mapping.
                TryEnableParentNext();
                PanelFieldAssignment.IsEnabled = true;
            }
        }

        /// <summary>
        /// Date, open, high, low, close and volume must be mapped; time is required only when its
        /// checkbox is checked, and both indicator combos only when the custom indicator checkbox
        /// is checked. A null checkbox state counts as unchecked. The NONE entry counts as a
        /// selection.
        /// </summary>
        public bool IsNextEnabled()
        {
            if ((CkbTimeEnabled.IsChecked.HasValue == false || (CkbTimeEnabled.IsChecked.Value == false || CbxTime.SelectedIndex > -1))
                && CbxDate.SelectedIndex > -1 && CbxOpen.SelectedIndex > -1 && CbxHigh.SelectedIndex > -1 && CbxLow.SelectedIndex > -1
                && CbxClose.SelectedIndex > -1 && CbxVolume.SelectedIndex > -1 && (CkbCustomIndis.IsChecked.HasValue == false
                || (CkbCustomIndis.IsChecked.Value == false || (CbxLTForceBot.SelectedIndex > -1 && CbxLTForceTop.SelectedIndex > -1))))
            {
                return true;
            }

            return false;
        }

        private void Cbx_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            TryEnableParentNext();
        }

        private void CkbTimeEnabled_OnChecked(object sender, RoutedEventArgs e)
        {
            TryEnableParentNext();
        }

        private void TryEnableParentNext()
        {
            // Disabled first, then enabled only if the check passes, so the button never keeps a
            // stale enabled state.
            Parent.BtnNext.IsEnabled = false;
            if (IsNextEnabled())
            {
                Parent.BtnNext.IsEnabled = true;
            }
        }

        /// <summary>
        /// Checks only the six required columns and the file path; the time and indicator
        /// requirements are enforced through IsNextEnabled.
        /// </summary>
        public DataImportSettings CollectSettings()
        {
            bool timeEnabled = CkbTimeEnabled.IsChecked.HasValue && CkbTimeEnabled.IsChecked.Value;
            // SelectedValue is the ColIndex, or null with nothing selected, and the as int? cast
            // keeps that null.
            int? dateCol = CbxDate.SelectedValue as int?;
            int? timeCol = CbxTime.SelectedValue as int?;
            int? openCol = CbxOpen.SelectedValue as int?;
            int? highCol = CbxHigh.SelectedValue as int?;
            int? lowCol = CbxLow.SelectedValue as int?;
            int? closeCol = CbxClose.SelectedValue as int?;
            int? volumeCol = CbxVolume.SelectedValue as int?;
            bool customIndi = CkbCustomIndis.IsChecked.HasValue && CkbCustomIndis.IsChecked.Value;
            int? topIndiCol = CbxLTForceTop.SelectedValue as int?;
            int? botIndiCol = CbxLTForceBot.SelectedValue as int?;

            if (dateCol != null && openCol != null && highCol != null && lowCol != null && closeCol != null && volumeCol != null &&
                string.IsNullOrEmpty(SelectedFilePath) == false)
            {
                // Unmapped optional columns are passed as -1, while a chosen NONE entry passes
                // through as -999.
                if (timeCol == null) { timeCol = -1; }
                if (topIndiCol == null) { topIndiCol = -1; }
                if (botIndiCol == null) { botIndiCol = -1; }

                // An indeterminate header checkbox is set to false on the control itself, so the
                // .Value read below cannot fail.
                if (CkbHeadersRow.IsChecked == null) { CkbHeadersRow.IsChecked = false; }

                ComboBoxItem cbxItem = (ComboBoxItem) CbxDelimiter.SelectedItem;
                char delimiter = (char) cbxItem.Tag;

                DataImportSettingsCsv settings = new DataImportSettingsCsv(SelectedFilePath, delimiter, CkbSkipEmptyRows.IsChecked.Value,
                    CkbHeadersRow.IsChecked.Value, dateCol.Value, timeEnabled, timeCol.Value, openCol.Value, highCol.Value, lowCol.Value,
                    closeCol.Value, volumeCol.Value, customIndi, topIndiCol.Value, botIndiCol.Value);
                return settings;
            }

            return null;
        }

        /// <summary>
        /// Changing the delimiter re-reads the columns and discards the current mapping.
        /// </summary>
        private void CbxDelimiter_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            RepopulateColumns();
        }

        /// <summary>
        /// Unchecking makes the indicator combos optional, so Next may become enabled.
        /// </summary>
        private void CkbCustomIndis_OnUnchecked(object sender, RoutedEventArgs e)
        {
            TryEnableParentNext();
        }

        /// <summary>
        /// Checking makes both indicator combos required, so Next may become disabled.
        /// </summary>
        private void CkbCustomIndis_OnChecked(object sender, RoutedEventArgs e)
        {
            TryEnableParentNext();
        }
    }
}
