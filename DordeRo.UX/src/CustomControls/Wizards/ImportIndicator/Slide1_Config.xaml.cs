/*
 * First slide of the indicator import wizard. It fills the delimiter, indicator-type and timezone
 * combo boxes and shows a breadth view in the content placeholder. Whenever a file is chosen, the
 * delimiter changes or the view is set, it reloads the CSV's column lists into that view. Next
 * copies the view's collected settings onto the parent wizard and then asks the wizard's second
 * slide to read the breadth CSV. Initialize must run before any handler, since ParentWizard, View
 * and the combo items are set there.
 */
using System.Windows;
using System.Windows.Controls;
using DordeRo.Domain.Data;
using DordeRo.Domain.Enums;
using DordeRo.Domain.Helpers;
using DordeRo.UX.CustomControls.Wizards.ImportIndicator.Views;
using DordeRo.UX.Domain.Inheritance;


namespace DordeRo.UX.CustomControls.Wizards.ImportIndicator
{
    public partial class Slide1_Config : UserControl
    {
        private Wizard ParentWizard { get; set; }
        private IIndicatorImportSlideView View { get; set; }
        /// <summary>
        /// The one breadth view instance, built once in Initialize and reused each time the
        /// indicator type selects it.
        /// </summary>
        private ViewBreadth ViewBreadth { get; set; }

        /// <summary>
        /// Empty until a file is picked; RepopulateColumns does nothing while it stays empty.
        /// </summary>
        internal string SelectedFilePath { get; set; }


        public Slide1_Config()
        {
            InitializeComponent();
        }

        internal void Initialize(Wizard parent)
        {
            // Created first, because selecting an indicator type below can lead to SetViewBreadth,
            // which needs a view to show.
            ViewBreadth = new ViewBreadth(this);

            // Set before the delimiter is selected, so a column reload triggered by that selection
            // finds no file and returns.
            SelectedFilePath = string.Empty;

            CbxDelimiter.Items.Add(new ComboBoxItem { Content = "Tab", Tag = '\t' });
            CbxDelimiter.Items.Add(new ComboBoxItem { Content = ",", Tag = ',' });
            CbxDelimiter.Items.Add(new ComboBoxItem { Content = ";", Tag = ';' });
            // Index 2 selects ';' as the default delimiter.
            CbxDelimiter.SelectedIndex = 2;

            CbxIndicatorType.Items.Add(new ComboBoxItem { Content = "TAS MarketProfileBreadth", Tag = Indicators.TASBreadth });
            CbxIndicatorType.SelectedIndex = 0;

            ParentWizard = parent;

            CbxTimezone.ItemsSource = Common.GetTimezonesCbxItems();
            // Preselects index 12 of the list returned by Common.GetTimezonesCbxItems.
            CbxTimezone.SelectedIndex = 12;

            SetViewBreadth();
        }

        internal void SetViewBreadth()
        {
            View = ViewBreadth;
            SetView();
        }

        private void SetView()
        {
            ContentPlaceholder.Content = View;
            // Next starts disabled on every view switch and is enabled only if the new view
            // reports it is ready.
            BtnNext.IsEnabled = false;

            if (View != null)
            {
                if (View.IsNextEnabled())
                {
                    BtnNext.IsEnabled = true;
                }

                RepopulateColumns();
            }
        }

        private void BtnNext_OnClick(object sender, RoutedEventArgs e)
        {
            // Settings must be stored on the wizard first, because Slide2.ReadBreadthCsv reads
            // them from there.
            ParentWizard.Settings = View.CollectSettings();

            ComboBoxItem selectedComboBoxItem = CbxIndicatorType.SelectedItem as ComboBoxItem;
            Indicators? indicatorType = selectedComboBoxItem.Tag as Indicators?;
            if (indicatorType != null)
            {
                switch (indicatorType)
                {
                    case Indicators.TASBreadth:
                        ParentWizard.Slide2.ReadBreadthCsv();
                        break;
                }
            }
        }

        private void BtnChooseFile_OnClick(object sender, RoutedEventArgs e)
        {
            OpenFileDialogResult result = FileReader.OpenFileDialog(new[] { "csv" }, ParentWizard.Log);

            if (result != null)
            {
                SelectedFilePath = result.FilePath;
                LblFileName.Text = result.FileName;
                RepopulateColumns();
            }
        }

        /// <summary>
        /// Gives the view two column lists: the CSV's columns as read, and a copy with an extra
        /// "NONE" column.
        /// </summary>
        private void RepopulateColumns()
        {
            if (!string.IsNullOrEmpty(SelectedFilePath))
            {
                ComboBoxItem selectedItem = (ComboBoxItem)CbxDelimiter.SelectedItem;
                // The delimiter character is stored in the Tag of each delimiter item.
                char delimiter = (char)selectedItem.Tag;

                var columns = FileReader.GetColumnsCsv(SelectedFilePath, delimiter);
                var columns2 = new System.Collections.Generic.List<CsvColumn>(columns);

                // The sentinel index -999 marks an indicator value that has no column in the CSV,
                // so it can be chosen where a value is absent.
                columns2.Add(new CsvColumn(-999, "NONE", "This Indicator's val does not exist in CSV"));


                View.RepopulateColumns(columns, columns2);
            }
        }

        private void CbxDelimiter_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            RepopulateColumns();
        }

        private void CbxIndicatorType_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBoxItem selectedComboBoxItem = CbxIndicatorType.SelectedItem as ComboBoxItem;
            Indicators? indicatorType = selectedComboBoxItem.Tag as Indicators?;
            if (indicatorType != null)
            {
                switch (indicatorType)
                {
                    case Indicators.TASBreadth:
                        SetViewBreadth();
                        break;
                }
            }
        }
    }
}
