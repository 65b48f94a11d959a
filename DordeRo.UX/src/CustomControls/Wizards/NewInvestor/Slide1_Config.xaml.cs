/*
 * Runs the first slide of the new-investor wizard. Initialize fills a list with one unselected
 * entry per strategy of each vendor and refills SupportedStrategies to match. Next is enabled only
 * while both name boxes hold text. Clicking Next builds an Investor from the ids of the checked
 * entries and passes it to AddInvestor on a new MainWindowManipulator. Initialize must run before
 * Next is clicked, or the list stays empty.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using DordeRo.Domain.Data;
using DordeRo.Domain.Inheritance;
using DordeRo.UX.Domain;
using DordeRo.UX.Helpers;

namespace DordeRo.UX.CustomControls.Wizards.NewInvestor
{
    /// <summary>
    /// Interaction logic for Slide1_Config.xaml
    /// </summary>
    public partial class Slide1_Config : UserControl
    {
        public Slide1_Config()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Set by Initialize and not read anywhere else in this class.
        /// </summary>
        private Wizard ParentWizard { get; set; }

        /// <summary>
        /// BtnNext_OnClick looks up each selected entry here by matching its IdString against Id.
        /// </summary>
        public List<VelteTec> SupportedStrategies = new List<VelteTec>();

        internal void Initialize(Wizard parent)
        {
            ParentWizard = parent;


            var mwManipulator = new MainWindowManipulator();
            List<SelectableViewModel> selectableViewModels = new List<SelectableViewModel>();

            List<IStrategyVendor> realVendors = mwManipulator.GetStrategyVendors();
            List<IStrategyVendor> vendorsList = new List<IStrategyVendor>();

            foreach (var vendor in realVendors)
            {
                // The loop below reads the results of Clone, not the vendors returned by
                // GetStrategyVendors.
                vendorsList.Add(vendor.Clone());
            }

            // Clearing first keeps repeated Initialize calls from adding the same strategies
            // twice.
            SupportedStrategies.Clear();

            foreach (IStrategyVendor selectedVendor in vendorsList)
            {
                foreach (VelteTec strategy in selectedVendor.Strategies)
                {
                    SupportedStrategies.Add(strategy.Clone());

                    // Description holds the vendor's display name, and Code holds the first
                    // character of the strategy name, so "Alpha" gives 'A'.
                    selectableViewModels.Add(new SelectableViewModel
                    {
                        IsSelected = false,
                        Name = strategy.StrategyName,
                        Description = selectedVendor.DisplayName,
                        IdString = strategy.Id,
                        Code = strategy.StrategyName.First()
                    });
                }
            }

            ListStrategies.ItemsSource = selectableViewModels;
            // Sets the starting state of Next, which stays disabled while either name box is
            // empty.
            TryEnableNext();
        }

        private void BtnNext_OnClick(object sender, RoutedEventArgs e)
        {
            var mwManipulator = new MainWindowManipulator();
            var selectedStrategiesIds = new List<string>();

            // Only checked entries add an id, so with nothing checked the investor gets an empty
            // list. Ids keep the order of the list.
            foreach (SelectableViewModel item in ListStrategies.Items)
            {
                if (item.IsSelected)
                {
                    VelteTec strategy = SupportedStrategies.SingleOrDefault(x => x.Id == item.IdString);
                    selectedStrategiesIds.Add(strategy.Id);
                }
            }

            Investor newInvestor = new Investor(TbxName.Text, TbxLastName.Text, selectedStrategiesIds, mwManipulator);

            mwManipulator.AddInvestor(newInvestor);
        }

        private void TryEnableNext()
        {
            // IsNullOrEmpty treats whitespace as text, so a single space in each box enables Next.
            if (!string.IsNullOrEmpty(TbxName.Text) && !string.IsNullOrEmpty(TbxLastName.Text))
            {
                BtnNext.IsEnabled = true;
            }
            else
            {
                BtnNext.IsEnabled = false;
            }
        }

        /// <summary>
        /// Both text handlers re-run the check, so the button follows every edit.
        /// </summary>
        private void TbxName_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            TryEnableNext();
        }

        private void TbxLastName_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            TryEnableNext();
        }
    }
}
