/*
 * Shows one instrument's data set as a card with summary labels, a grid of its main-timeframe
 * bars, and in-place editors for name, price per point, point size, lot size and leverage.
 * Initialize stores the instrument and fills the labels and the grid. The two-argument constructor
 * also creates the MainWindowManipulator and keeps the portfolio view that the save handlers use.
 * Each editable value follows one cycle: the edit button swaps the label for an input panel,
 * cancel swaps it back, and save writes the instrument fetched by id, persists it and then
 * restores the label. The numeric saves first parse the box and notify the main data before
 * persisting.
 */
namespace DordeRo.UX.CustomControls.Cards
{
    using System.Globalization;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    using DordeRo.Domain.Brokers.UnifiedData;
    using DordeRo.UX.Helpers;
    using DordeRo.UX.Views;

    /// <summary>
    ///     Interaction logic for CardDataSetInfo.xaml
    /// </summary>
    public partial class CardDataSetInfo : UserControl
    {

        #region Construction

        /// <summary>
        /// Only the two-argument constructor creates this. With the parameterless constructor it
        /// stays null, yet every save, the lot-size edit and the import button call through it.
        /// </summary>
        private MainWindowManipulator windowManipulator;

        /// <summary>
        /// Runs only the XAML setup. No instrument is set, so Initialize must be called before
        /// RefreshData or RefreshGrid.
        /// </summary>
        public CardDataSetInfo()
        {
            this.InitializeComponent();
        }

        public CardDataSetInfo(Instrument Instrument, ViewPortfolioManagerEditor view)
        {
            this.InitializeComponent();
            // InitializeComponent must come first because RefreshData writes to the named
            // controls. Initialize touches only the instrument and the controls, so it can run
            // before the manipulator is assigned.
            this.Initialize(Instrument);
            this.windowManipulator = new MainWindowManipulator();
            this.PortfolioView = view;
        }

        /// <summary>
        /// Kept so the name save can rebuild the portfolio's instrument list after a rename.
        /// </summary>
        private ViewPortfolioManagerEditor PortfolioView { get; set; }

        #endregion

        #region Properties

        public Instrument Instrument { get; set; }

        #endregion

        #region Methods

        /// <summary>
        /// Can be called again to show another instrument. The labels are filled before the grid is
        /// rebound.
        /// </summary>
        public void Initialize(Instrument Instrument)
        {
            this.Instrument = Instrument;
            this.RefreshData();
            this.RefreshGrid();
        }

        public void RefreshData()
        {
            // Bar length is the smaller of the first two gaps between consecutive bars, so at
            // least three bars are needed. Example: dates 10:00, 09:00 and 08:30 give gaps of
            // 01:00:00 and 00:30:00, so the label shows 00:30:00. With bars oldest first both gaps
            // are negative, and the one with the larger magnitude is shown.
            var diff = this.Instrument.MainTFData.Data[0].Date.Subtract(this.Instrument.MainTFData.Data[1].Date);
            var diff2 = this.Instrument.MainTFData.Data[1].Date.Subtract(this.Instrument.MainTFData.Data[2].Date);

            var resultDiff = diff.ToString();
            if (diff2 < diff)
            {
                resultDiff = diff2.ToString();
            }

            this.TbxTitle.Text = this.Instrument.Symbol;
            this.LblTitle.Text = this.Instrument.Symbol;
            // From and To come from Min and Max over all dates, so they hold whatever the order of
            // the bars.
            this.LblFrom.Text = this.Instrument.MainTFData.Data.Min(x => x.Date).ToString();
            this.LblTo.Text = this.Instrument.MainTFData.Data.Max(x => x.Date).ToString();
            this.LblBarCount.Text = this.Instrument.MainTFData.Data.Count.ToString();
            this.LblBarLength.Text = resultDiff;
            this.LblLotSize.Text = this.Instrument.FullLotSize.ToString();
            this.LblTImeframe.Text = this.Instrument.MainTimeframe.ToString();
            this.LblPointSize.Text = this.Instrument.PointSize.ToString();
            this.LblPricePerPoint.Text = this.Instrument.PricePerPoint.ToString();
            this.LblBaseCurrency.Text = this.Instrument.BaseCurrency.ToString();
            // The edit boxes are seeded here as well. Only the lot-size edit reloads its box
            // later, so the other boxes keep text from a cancelled edit until the next refresh.
            this.TbxPointSize.Text = this.Instrument.PointSize.ToString();
            this.TbxPricePerPoint.Text = this.Instrument.PricePerPoint.ToString();
            this.TbxLotSize.Text = this.Instrument.FullLotSize.ToString();
            // Only the buy leverage is shown, in both the box and the label.
            this.TbxLeverage.Text = this.Instrument.MaxBuyLeverage.ToString();
            this.LblLeverage.Text = this.Instrument.MaxBuyLeverage.ToString();
        }
        
        public void RefreshGrid()
        {
            // Clearing first makes the second assignment a real change even when MainTFData is the
            // same object, so the bindings are evaluated again. Items.Refresh then rebuilds the
            // grid's view of the rows.
            this.DataContext = null;
            this.DataContext = this.Instrument.MainTFData;

            this.DGData.Items.Refresh();
        }
        
        private void BtnEditName_OnClick(object sender, RoutedEventArgs e)
        {
            // Hidden rather than Collapsed keeps each panel's layout space, so the card does not
            // shift while a value is edited.
            this.PanelNameDisplay.Visibility = Visibility.Hidden;
            this.PanelNameEdit.Visibility = Visibility.Visible;
        }

        private void BtnCancelName_OnClick(object sender, RoutedEventArgs e)
        {
            this.PanelNameDisplay.Visibility = Visibility.Visible;
            this.PanelNameEdit.Visibility = Visibility.Hidden;
        }

        private void BtnSaveName_OnClick(object sender, RoutedEventArgs e)
        {
            var instrument = this.windowManipulator.GetInstrumentById(this.Instrument.Id);

            // The previous symbol is captured before Symbol is overwritten, so UpdateInstrument
            // receives both the old and the new name.
            var oldName = instrument.Symbol;

            instrument.Symbol = this.TbxTitle.Text;
            this.windowManipulator.GetDatabase().UpdateInstrument(instrument, oldName);

            // After the database write, the rename is pushed into the main window's data by id,
            // and the portfolio list is rebuilt so both show the new symbol.
            this.windowManipulator.GetMainWindow().Data.RenameInstrument(this.Instrument.Id, instrument.Symbol);

            this.PortfolioView.PopulateInstruments();

            this.LblTitle.Text = this.TbxTitle.Text;
            this.PanelNameDisplay.Visibility = Visibility.Visible;
            this.PanelNameEdit.Visibility = Visibility.Hidden;
        }

        private void BtnEditPricePerPoint_OnClick(object sender, RoutedEventArgs e)
        {
            this.BtnEditPricePerPoint.Visibility = Visibility.Hidden;
            this.BtnCancelPricePerPoint.Visibility = Visibility.Visible;
            this.PanelEditPricePerPoint.Visibility = Visibility.Visible;
            this.LblPricePerPoint.Visibility = Visibility.Hidden;
        }

        private void BtnSavePricePerPoint_OnClick(object sender, RoutedEventArgs e)
        {
            var instrument = this.windowManipulator.GetInstrumentById(this.Instrument.Id);
            // InvariantCulture makes '.' the decimal separator on any locale, matching the input
            // filter. Text such as "-", "1.2.3" or an empty box passes the filter and is not saved.
            double pricePerPoint;
            if (!double.TryParse(this.TbxPricePerPoint.Text, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out pricePerPoint)) return;
            instrument.PricePerPoint = pricePerPoint;
            // The order is: set the value, notify listeners on the main data, then persist. The
            // label and the buttons change only after all three calls return.
            this.windowManipulator.GetMainData().Notify();
            this.windowManipulator.GetDatabase().UpdateInstrument(instrument);

            // The label shows the text exactly as typed, so "0.50" stays "0.50", while RefreshData
            // later prints the stored double with default formatting.
            this.LblPricePerPoint.Text = this.TbxPricePerPoint.Text;
            this.BtnEditPricePerPoint.Visibility = Visibility.Visible;
            this.BtnCancelPricePerPoint.Visibility = Visibility.Hidden;
            this.PanelEditPricePerPoint.Visibility = Visibility.Hidden;
            this.LblPricePerPoint.Visibility = Visibility.Visible;
        }

        private void BtnCancelPricePerPoint_OnClick(object sender, RoutedEventArgs e)
        {
            this.BtnEditPricePerPoint.Visibility = Visibility.Visible;
            this.BtnCancelPricePerPoint.Visibility = Visibility.Hidden;
            this.PanelEditPricePerPoint.Visibility = Visibility.Hidden;
            this.LblPricePerPoint.Visibility = Visibility.Visible;
        }

        private void BtnEditLeverage_OnClick(object sender, RoutedEventArgs e)
        {
            this.BtnEditLeverage.Visibility = Visibility.Hidden;
            this.BtnCancelLeverage.Visibility = Visibility.Visible;
            this.PanelEditLeverage.Visibility = Visibility.Visible;
            this.LblLeverage.Visibility = Visibility.Hidden;
        }

        private void BtnSaveLeverage_OnClick(object sender, RoutedEventArgs e)
        {
            var instrument = this.windowManipulator.GetInstrumentById(this.Instrument.Id);
            // Whole numbers only. "2.5" passes the input filter and is not saved. One value sets
            // both buy and sell leverage.
            int leverage;
            if (!int.TryParse(this.TbxLeverage.Text, NumberStyles.Integer, CultureInfo.InvariantCulture, out leverage)) return;
            instrument.MaxBuyLeverage = leverage;
            instrument.MaxSellLeverage = leverage;
            this.windowManipulator.GetMainData().Notify();
            this.windowManipulator.GetDatabase().UpdateInstrument(instrument);

            this.LblLeverage.Text = this.TbxLeverage.Text;
            this.BtnEditLeverage.Visibility = Visibility.Visible;
            this.BtnCancelLeverage.Visibility = Visibility.Hidden;
            this.PanelEditLeverage.Visibility = Visibility.Hidden;
            this.LblLeverage.Visibility = Visibility.Visible;
        }

        private void BtnCancelLeverage_OnClick(object sender, RoutedEventArgs e)
        {
            this.BtnEditLeverage.Visibility = Visibility.Visible;
            this.BtnCancelLeverage.Visibility = Visibility.Hidden;
            this.PanelEditLeverage.Visibility = Visibility.Hidden;
            this.LblLeverage.Visibility = Visibility.Visible;
        }

        private void TbxDouble_OnPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // The pattern matches any character other than a digit, '.' or '-'. Typed text such as
            // "a" or "," is swallowed by setting Handled, while "5", "." and "-" go through.
            // Position is not checked, so "1-2" can still be typed.
            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex("[^0-9.-]+");
            if (regex.IsMatch(e.Text))
            {
                e.Handled = true;
            }
        }

        private void BtnSavePointSize_OnClick(object sender, RoutedEventArgs e)
        {
            var instrument = this.windowManipulator.GetInstrumentById(this.Instrument.Id);
            decimal pointSize;
            // NumberStyles.Number accepts a sign, whitespace, thousands separators and a decimal
            // point but no exponent. decimal keeps the typed digits exactly, for example 0.0001.
            if (!decimal.TryParse(this.TbxPointSize.Text, NumberStyles.Number, CultureInfo.InvariantCulture, out pointSize)) return;
            instrument.PointSize = pointSize;
            this.windowManipulator.GetMainData().Notify();
            this.windowManipulator.GetDatabase().UpdateInstrument(instrument);

            this.LblPointSize.Text = this.TbxPointSize.Text;
            this.BtnEditPointSize.Visibility = Visibility.Visible;
            this.BtnCancelPointSize.Visibility = Visibility.Hidden;
            this.PanelEditPointSize.Visibility = Visibility.Hidden;
            this.LblPointSize.Visibility = Visibility.Visible;
        }

        private void BtnCancelPointSize_OnClick(object sender, RoutedEventArgs e)
        {
            this.BtnEditPointSize.Visibility = Visibility.Visible;
            this.BtnCancelPointSize.Visibility = Visibility.Hidden;
            this.PanelEditPointSize.Visibility = Visibility.Hidden;
            this.LblPointSize.Visibility = Visibility.Visible;
        }

        private void BtnEditPointSize_OnClick(object sender, RoutedEventArgs e)
        {
            this.BtnEditPointSize.Visibility = Visibility.Hidden;
            this.BtnCancelPointSize.Visibility = Visibility.Visible;
            this.PanelEditPointSize.Visibility = Visibility.Visible;
            this.LblPointSize.Visibility = Visibility.Hidden;
        }

        private void BtnCancelLotSize_OnClick(object sender, RoutedEventArgs e)
        {
            this.BtnEditLotSize.Visibility = Visibility.Visible;
            this.BtnCancelLotSize.Visibility = Visibility.Hidden;
            this.PanelEditLotSize.Visibility = Visibility.Hidden;
            this.LblLotSize.Visibility = Visibility.Visible;
        }

        private void BtnEditLotSize_OnClick(object sender, RoutedEventArgs e)
        {
            this.BtnEditLotSize.Visibility = Visibility.Hidden;
            this.BtnCancelLotSize.Visibility = Visibility.Visible;
            var instrument = this.windowManipulator.GetInstrumentById(this.Instrument.Id);
            // Unlike the other edit buttons, this one reloads the box from the stored instrument,
            // which drops text left over from a cancelled edit.
            this.TbxLotSize.Text = instrument.FullLotSize.ToString();
            this.PanelEditLotSize.Visibility = Visibility.Visible;
            this.LblLotSize.Visibility = Visibility.Hidden;
        }

        private void BtnSaveLotSize_OnClick(object sender, RoutedEventArgs e)
        {
            var instrument = this.windowManipulator.GetInstrumentById(this.Instrument.Id);
            int fullLotSize;
            // This parse uses the current culture and the default integer style, unlike the other
            // saves, which fix InvariantCulture. Text such as "1.5" is rejected and nothing
            // changes.
            if (!int.TryParse(this.TbxLotSize.Text, out fullLotSize)) return;
            instrument.FullLotSize = fullLotSize;
            this.windowManipulator.GetMainData().Notify();
            this.windowManipulator.GetDatabase().UpdateInstrument(instrument);
            this.LblLotSize.Text = this.TbxLotSize.Text;
            this.BtnEditLotSize.Visibility = Visibility.Visible;
            this.BtnCancelLotSize.Visibility = Visibility.Hidden;
            this.PanelEditLotSize.Visibility = Visibility.Hidden;
            this.LblLotSize.Visibility = Visibility.Visible;
        }

        #endregion

        private void BtnImportIndicator_OnClick(object sender, RoutedEventArgs e)
        {
            // The dialog receives this card's instrument and the manipulator's log. Show targets
            // the DialogHost identified as "RootDialog", and its returned task is not awaited, so
            // the handler returns at once.
            var dialog = new CardImportIndicator(this.Instrument, this.windowManipulator.GetLog());
            MaterialDesignThemes.Wpf.DialogHost.Show(dialog, "RootDialog");
        }
    }
}
