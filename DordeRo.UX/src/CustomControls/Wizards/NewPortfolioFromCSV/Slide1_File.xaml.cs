/*
 * First page of the portfolio-from-CSV wizard: the user picks a CSV file, a delimiter and a
 * portfolio name, and maps file columns to symbol, exchange, currency and type. Choosing a file or
 * changing the delimiter rereads the header and refills all four column pickers, preselecting
 * guesses from header text. Input changes rerun TryEnableNext, which gates the Next button, and
 * Next packs the choices into PortfolioFromCSVSettings for the second slide's CreatePortfolio.
 * Initialize must run first, since it sets the parent wizard and fills the delimiter list that
 * later code casts from.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DordeRo.Domain.Helpers;

namespace DordeRo.UX.CustomControls.Wizards.NewPortfolioFromCSV
{
    /// <summary>
    /// Interakční logika pro Slide1_File.xaml
    /// </summary>
    public partial class Slide1_File : UserControl
    {
        /// <summary>
        /// Owning wizard, set by Initialize; gives access to the second slide and to the window
        /// manipulator's log.
        /// </summary>
        public Wizard ParentWizard { get; set; }
        /// <summary>
        /// Full path of the chosen CSV; stays empty until a file is picked, which blocks column
        /// loading and settings collection.
        /// </summary>
        internal string SelectedFilePath { get; set; }

        public Slide1_File()
        {
            InitializeComponent();
        }

        internal void Initialize(Wizard parent)
        {
            this.ParentWizard = parent;
            SelectedFilePath = string.Empty;

            // Each item's Tag holds the delimiter char, which RepopulateColumns and
            // CollectSettings cast back to char.
            CbxDelimiter.Items.Add(new ComboBoxItem { Content = "Tab", Tag = '\t' });
            CbxDelimiter.Items.Add(new ComboBoxItem { Content = ",", Tag = ',' });
            CbxDelimiter.Items.Add(new ComboBoxItem { Content = ";", Tag = ';' });
            CbxDelimiter.SelectedIndex = 1;

            TryEnableNext();
        }

        private void BtnNext_OnClick(object sender, RoutedEventArgs e)
        {
            ParentWizard.Slide2.CreatePortfolio(CollectSettings());
        }

        private void TryEnableNext()
        {
            // Next needs a chosen symbol column and a non-empty name; the optional exchange,
            // currency and type pickers aren't checked.
            if (CbxSymbol.SelectedIndex > -1 && TbxName.Text.Length > 0) {
                BtnNext.IsEnabled = true;
            } else {
                BtnNext.IsEnabled = false;
            }
        }

        private void TbxCSVPath_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            TryEnableNext();
        }

        private void BtnChooseFile_OnClick(object sender, RoutedEventArgs e)
        {
            // The dialog is limited to csv files; a null result keeps the previous file and
            // columns.
            var selectedFile = FileReader.OpenFileDialog(new [] {"csv"}, ParentWizard.WindowManipulator.GetLog());
            if (selectedFile != null) {
                SelectedFilePath = selectedFile.FilePath;
                LblFileName.Text = selectedFile.FileName;
                RepopulateColumns();
            }
        }

        /// <summary>
        /// Returns null when no file has been chosen; otherwise copies delimiter, path, column
        /// indexes and flags. An optional column's index is copied only when its checkbox is
        /// ticked, so an unticked one keeps the settings object's default index.
        /// </summary>
        public PortfolioFromCSVSettings CollectSettings()
        {
            var settings = new PortfolioFromCSVSettings();

            int? symbolCol = CbxSymbol.SelectedIndex;

            if(symbolCol != null && !string.IsNullOrEmpty(SelectedFilePath)) {
                var cbxDelimiterItemSelected = (ComboBoxItem)CbxDelimiter.SelectedItem;
                settings.Delimiter = (char)cbxDelimiterItemSelected.Tag;
                settings.CsvPath = SelectedFilePath;
                settings.SymbolColIndex = symbolCol.Value;
                // Value needs a non-null IsChecked here, while the three flags below read null as
                // false.
                settings.SkipEmptyEntries = CkbSkipEmptyRows.IsChecked.Value;
                settings.ExchangeAvailable = CkbExchangeEnabled.IsChecked.GetValueOrDefault();
                settings.CurrencyAvailable = CkbCurrencyEnabled.IsChecked.GetValueOrDefault();
                settings.TypeAvailable = CkbTypeEnabled.IsChecked.GetValueOrDefault();

                if (settings.ExchangeAvailable) {
                    // SelectedIndex is -1 when nothing is picked, so a ticked box with no column
                    // passes -1 on.
                    settings.ExchangeColIndex = CbxExchange.SelectedIndex;
                }

                if (settings.CurrencyAvailable) {
                    settings.CurrencyColIndex = CbxCurrency.SelectedIndex;
                }
                
                if (settings.TypeAvailable) {
                    settings.TypeColIndex = CbxType.SelectedIndex;
                }

                settings.PortfolioName = TbxName.Text;

                return settings;
            }

            return null;
        }

        /// <summary>
        /// Reads header names with the current delimiter and binds the same list to all four
        /// pickers, showing DisplayName and using ColIndex as value.
        /// </summary>
        private void RepopulateColumns()
        {
            if (!string.IsNullOrEmpty(SelectedFilePath)) {
                var cbxDelimiterItemSelected = (ComboBoxItem)CbxDelimiter.SelectedItem;
                var selectedDelimiter = (char)cbxDelimiterItemSelected.Tag;

                var options = FileReader.GetColumnsCsv(SelectedFilePath, selectedDelimiter);

                CbxSymbol.ItemsSource = options;
                CbxExchange.ItemsSource = options;
                CbxCurrency.ItemsSource = options;
                CbxType.ItemsSource = options;

                CbxSymbol.SelectedValuePath = "ColIndex";
                CbxExchange.SelectedValuePath = "ColIndex";
                CbxCurrency.SelectedValuePath = "ColIndex";
                CbxType.SelectedValuePath = "ColIndex";

                CbxSymbol.DisplayMemberPath = "DisplayName";
                CbxExchange.DisplayMemberPath = "DisplayName";
                CbxCurrency.DisplayMemberPath = "DisplayName";
                CbxType.DisplayMemberPath = "DisplayName";

                // Reset so picks from a previous file or delimiter don't carry over to the new
                // column list.
                CbxSymbol.SelectedIndex = -1;
                CbxExchange.SelectedIndex = -1;
                CbxCurrency.SelectedIndex = -1;
                CbxType.SelectedIndex = -1;

                // Guesses use a lower-cased substring of the header and take the first match:
                // headers "Ticker,Exchange,Currency" preselect Ticker, Exchange and Currency, and
                // a header "Currency Type" would match both the currency and type guesses.
                var symbolCol = options.Where(x => x.DisplayName.ToLower().Contains("symbol") || x.DisplayName.ToLower().Contains("ticker"))
                    .FirstOrDefault();

                var exchangeCol = options.Where(x => x.DisplayName.ToLower().Contains("exchange"))
                    .FirstOrDefault();

                var currencyCol = options.Where(x => x.DisplayName.ToLower().Contains("curr"))
                    .FirstOrDefault();

                var typeCol = options.Where(x => x.DisplayName.ToLower().Contains("type"))
                    .FirstOrDefault();

                if (symbolCol != null) {
                    CbxSymbol.SelectedItem = symbolCol;
                }

                if (exchangeCol != null) {
                    CbxExchange.SelectedItem = exchangeCol;
                }
                
                if (currencyCol != null) {
                    CbxCurrency.SelectedItem = currencyCol;
                }
                
                if (typeCol != null) {
                    CbxType.SelectedItem = typeCol;
                }


                // Rechecked because the symbol pick may have changed; the field-assignment panel
                // is enabled only once columns are loaded.
                TryEnableNext();
                PanelFieldAssignment.IsEnabled = true;
            }
        }

        private void Cbx_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            TryEnableNext();
        }

        private void CbxDelimiter_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // A different delimiter splits the header differently, so the columns are reloaded;
            // without a file this does nothing.
            RepopulateColumns();
        }

        private void CkbEnabled_OnChecked(object sender, RoutedEventArgs e)
        {
            TryEnableNext();
        }

        private void TbxName_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            TryEnableNext();
        }
    }
}
