/*
 * Shows the investors in a list box and rebuilds the list each time the main data observer calls
 * Update. Initialize stores the trade history, binds the list and registers for notifications.
 * Selecting an investor opens an info card that gets the stored history, and the new-investor
 * button shows a card in a dialog.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using DordeRo.Domain.Brokers.UnifiedData;
using DordeRo.Domain.Data;
using DordeRo.Domain.Inheritance;
using DordeRo.UX.Helpers;
using DordeRo.UX.CustomControls.Cards;
using MaterialDesignThemes.Wpf;

namespace DordeRo.UX.Views
{
    /// <summary>
    /// Interaction logic for ViewFundAssetsInvestors.xaml
    /// </summary>
    public partial class ViewFundAssetsInvestors : UserControl, IObserver
    {
        MainWindowManipulator windowManipulator { get; }

        private List<ExecutorTrade> allTradeHistory { get; set; }

        public ViewFundAssetsInvestors()
        {
            InitializeComponent();
            windowManipulator = new MainWindowManipulator();
        }

        /// <summary>
        /// The history is stored before binding, so any selection afterwards can pass it to
        /// CardInvestorInfo.
        /// </summary>
        public void Initialize(List<ExecutorTrade> allTradeHistory)
        {
            this.allTradeHistory = allTradeHistory;

            SetInvestorsDataSource();

            windowManipulator.ObserverMainData(this);
        }
        private void BtnNewInvestor_OnClick(object sender, RoutedEventArgs e)
        {
            ShowDialogAddInvestor();
        }

        private async void ShowDialogAddInvestor()
        {
            var card = new CardNewInvestor();
            // The identifier must match a DialogHost named RootDialog that is loaded when this
            // runs.
            await DialogHost.Show(card, "RootDialog");
        }
        /// <summary>
        /// Called through IObserver after ObserverMainData registers this view.
        /// </summary>
        public void Update()
        {
            SetInvestorsDataSource();
        }
        private void SetInvestorsDataSource()
        {
            this.LBInvestors.ItemsSource = windowManipulator.GetInvestors();
            RefreshList();
        }
        private void RefreshList()
        {
            // The view is refreshed so the list re-reads its items even when GetInvestors returns
            // the same collection object.
            System.ComponentModel.ICollectionView view = System.Windows.Data.CollectionViewSource.GetDefaultView(LBInvestors.ItemsSource);
            view.Refresh();
        }
        private void LBInvestors_OnSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var investor = ((ListBox)sender).SelectedItem as Investor;
            // When the selection is cleared, SelectedItem is null and the panel keeps showing the
            // last card.
            if (investor != null)
            {
                PanelInfo.Content = null;
                PanelInfo.Content = new CardInvestorInfo(investor, this.allTradeHistory);
            }


        }
    }
}
