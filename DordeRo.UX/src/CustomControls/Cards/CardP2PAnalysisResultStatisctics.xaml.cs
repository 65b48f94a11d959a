/*
 * Fills a WPF card with loan-analysis results. Initialize passes each breakdown of a
 * P2PLoanAnalysisResult to its own chart control and writes two summary figures as text. Nothing
 * is stored, so every call redraws the card from the given result alone.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using DordeRo.Domain;
using DordeRo.Domain.Analysis;
using DordeRo.Domain.Brokers.APIConnectors;
using DordeRo.Domain.Data;
using DordeRo.Domain.Helpers;
using DordeRo.Domain.Inheritance;
using DordeRo.UX.CustomControls.Charts;
using System.Windows.Threading;

namespace DordeRo.UX.CustomControls.Cards
{
    /// <summary>
    /// Interaction logic for CardP2PAnalysisResultStatisctics.xaml
    /// </summary>
    public partial class CardP2PAnalysisResultStatisctics : System.Windows.Controls.UserControl
    {

        public CardP2PAnalysisResultStatisctics()
        {
            InitializeComponent();
        }

        public void Initialize(P2PLoanAnalysisResult result)
        {
            // Each chart named in the XAML gets its own breakdown through that chart's Initialize.
            this.ChartDefaultByCredit.Initialize(result.DefaultsByCreditScrore);
            this.ChartDefaultByLoanTerm.Initialize(result.DefaultsByLoanTerm);
            this.ChartCountByLoanTerm.Initialize(result.CountByLoanTerm);
            this.ChartInterestByLoanTerm.Initialize(result.InterestByLoanTerm);
            this.ChartDefaultByLoanCat.Initialize(result.DefaultsByCategory);
            this.LblTotalLoans.Text = result.TotalLoansAmount.ToString();
            // Rounded to two places but shown without a "%" suffix.
            this.LblDefaultPer.Text = Math.Round(result.DefaultPer, 2).ToString();
        }
    }
}
