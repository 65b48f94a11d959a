/*
 * Card control that displays one strategy vendor: its name, DLL file version and path, id,
 * required timeframes and the list of its strategies. Initialize stores the vendor, then
 * RefreshData fills the labels and PopulateStrategies fills the list box, so Vendor must be set
 * before either of them runs.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using DordeRo.Domain.Inheritance;
using DordeRo.UX.Helpers;

namespace DordeRo.UX.CustomControls.Cards
{
    /// <summary>
    /// Interakční logika pro CardVendorInfo.xaml
    /// </summary>
    public partial class CardVendorInfo : UserControl
    {
        private MainWindowManipulator windowManipulator;

        public IStrategyVendor Vendor { get; set; }

        public CardVendorInfo()
        {
            InitializeComponent();
        }

        public CardVendorInfo(IStrategyVendor vendor)
        {
            InitializeComponent();
            Initialize(vendor);
            this.windowManipulator = new MainWindowManipulator();
        }

        public void Initialize(IStrategyVendor vendor)
        {
            Vendor = vendor;
            RefreshData();
            PopulateStrategies();
        }

        public void RefreshData()
        {
            LblTitle.Text = Vendor.DisplayName;
            // The version comes from the version resource of the file at DllPath, so that path
            // must name an existing file.
            LblDllVersion.Text = FileVersionInfo.GetVersionInfo(Vendor.DllPath).FileVersion;
            LblDllPath.Text = Vendor.DllPath;
            LblVendorId.Text = Vendor.Id;

            // Cleared first so a repeated refresh doesn't append to old text; each timeframe is
            // followed by "; ", so two timeframes A and B give "A; B; ".
            LblTimeframes.Text = "";
            foreach (var t in Vendor.RequiredTimeframes) {
                LblTimeframes.Text += t.ToString() + "; ";
            }
        }

        private void PopulateStrategies()
        {
            LbStrategies.Items.Clear();

            foreach (var s in Vendor.Strategies) {
                LbStrategies.Items.Add(s);
            }

            LbStrategies.SelectionChanged += StrategyItem_Selected;
        }

        private void StrategyItem_Selected(object sender, RoutedEventArgs e)
        {
        }
    }
}
