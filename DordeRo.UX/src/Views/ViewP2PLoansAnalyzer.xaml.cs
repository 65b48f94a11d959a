/*
 * Lets the user choose a historical loan data file and a lending platform, then runs the parent
 * view's analyzer and shows its result. Initialize must be called with the owning ViewP2PLoans
 * first, since the start handler reads TabLog, Analyzer and BacktesterTabs from it. Clicking the
 * file box opens a selector, and the start button is enabled only while a path is present.
 * Starting a run attaches a fresh log to the parent's log tab, runs the analysis, then adds a
 * results tab or reports cancellation.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DordeRo.Domain.Data;
using DordeRo.Domain.Enums;
using DordeRo.Domain.Helpers;
using DordeRo.UX.CustomControls.Cards;

namespace DordeRo.UX.Views
{
    public partial class ViewP2PLoansAnalyzer : UserControl
    {
        public ViewP2PLoans ParentView { get; set; }
        
        public ViewP2PLoansAnalyzer()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Must run before any click handler, because ParentView stays null until it is set here.
        /// </summary>
        internal void Initialize(ViewP2PLoans parentView)
        {
            this.ParentView = parentView;
            CbxLoanPlatform.ItemsSource = Common.GetSupportedP2PLoanPlatforms();
            CbxLoanPlatform.SelectedIndex = 0;
            TryEnableStartButton();
            // Stop stays hidden until a run starts; the start handler swaps the visibility of the
            // two buttons and swaps it back when the run ends.
            BtnStop.Visibility = Visibility.Hidden;
        }
        
        /// <summary>
        /// Checks only that the path text is non-empty; it does not check that the file exists.
        /// </summary>
        private void TryEnableStartButton()
        {
            if (!string.IsNullOrEmpty(TbxDataFile.Text))
            {
                BtnStart.IsEnabled = true;
            }
            else
            {
                BtnStart.IsEnabled = false;
            }
        }
        
        private void BtnStart_OnClick(object sender, RoutedEventArgs e)
        {
            P2PLoanAnalyzerSettings settings = CollectSettings();
            // Each run gets a new log and log card, replacing whatever the parent's log tab showed
            // before.
            LogMessenger log = new LogMessenger("P2PLoans");
            CardLog cardLog = new CardLog();
            cardLog.Initialize(log);

            settings.Log = log;
            ParentView.TabLog.IsEnabled = true;
            ParentView.TabLog.Content = cardLog;

            this.BtnStop.IsEnabled = true;
            this.BtnStop.Visibility = Visibility.Visible;
            this.BtnStart.Visibility = Visibility.Hidden;
            
           // Execute is called directly inside the click handler, so the handler waits for it to
           // return. A null result is treated below as a cancelled run.
           P2PLoanAnalysisResult results = ParentView.Analyzer.Execute(settings);

            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                if (results != null)
                {
                    ViewP2PAnalysisResults win1 = new ViewP2PAnalysisResults();
                    win1.Initialize(results);
                    // The format string has no placeholders, so the header is always "RESULTS",
                    // and each successful run adds another tab with that same name.
                    string header = string.Format("RESULTS", new object[0]);
                    TabItem p2pAnalysisResult = new TabItem
                    {
                        Header = header,
                        Content = win1
                    };
                    (this.ParentView.BacktesterTabs as ItemsControl).Items.Add(p2pAnalysisResult);
                    LblMessage.Text = "Analysis executed successfully. Results tabs are available for investigation.";
                }
                else
                {
                    LblMessage.Text = "Analysis was canceled by user";
                }
                BtnStop.Visibility = Visibility.Hidden;
                BtnStart.Visibility = Visibility.Visible;
            }));
        }
        
        private P2PLoanAnalyzerSettings CollectSettings()
        {
            P2PLoanAnalyzerSettings settings = new P2PLoanAnalyzerSettings();
            settings.HistoricalLoanDataFile = TbxDataFile.Text;
            // The nullable cast yields null when the selected item is not a P2PLoanPlatform, for
            // example when nothing is selected.
            settings.LoanPlatform = CbxLoanPlatform.SelectedItem as P2PLoanPlatform?;

            return settings;
        }
        
        private void TbxDataFile_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // The chosen path replaces the current text, and TryEnableStartButton then
            // re-evaluates whether Start can be used.
            string file = Common.OpenFileSelectorDlg();
            TbxDataFile.Text = file;
            TbxDataFile.CaretIndex = file.Length - 1;
            TryEnableStartButton();
        }
        
        private void BtnStop_Click(object sender, RoutedEventArgs e)
        {

        }
    }
}
