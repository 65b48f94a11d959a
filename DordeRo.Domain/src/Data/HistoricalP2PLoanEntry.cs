/*
 * Holds one row of historical peer-to-peer loan data. Almost every field is nullable, so a value
 * missing from the source stays empty instead of turning into zero or a default date. Two computed
 * properties sort monthly household income and available income into fixed band labels so that
 * loans can be grouped by income range. Each of them reads only its own field and is recomputed on
 * every access, with nothing cached.
 */
using DordeRo.Domain.Enums;
using System;

namespace DordeRo.Domain.Data
{
    public class HistoricalP2PLoanEntry
    {
        public int? ListingID { get; set; }
        public DateTime? CreationDate { get; set; }
        public DateTime? LoanDisbursalDate { get; set; }
        public DateTime? FirstInstallementDate { get; set; }
        public DateTime? ExpectedRepaimentDate { get; set; }
        public DateTime? ActualRepaimentDate { get; set; }
        /// <summary>
        /// Nullable bool, so it has three states: true, false, or not known.
        /// </summary>
        public bool? LoanDisbursedStatus { get; set; }
        public int? LoanPaidStatus { get; set; }
        public int? DaysLate { get; set; }
        public string Username { get; set; }
        public string ListingTitle { get; set; }
        public string ListingCategory { get; set; }
        public string CreditScore { get; set; }
        public bool? JobLossInsurance { get; set; }
        public double? LoanAmount { get; set; }
        public int? LoanPeriod { get; set; }
        public double? EffectiveAnnualInerestRate { get; set; }
        public double? PrefferedRate { get; set; }
        public double? AmountOutstanding { get; set; }
        public double? MonthlyInstallement { get; set; }
        public double? RepaidLoan { get; set; }
        public double? InterestPaid { get; set; }
        public int? LatePayments { get; set; }
        /// <summary>
        /// Unlike the fields around it this enum is not nullable, so an entry that never sets it
        /// holds the enum's zero value.
        /// </summary>
        public P2PLoanStatus LoanStatus { get; set; }
        public string MarketType { get; set; }
        public string Gender { get; set; }
        public string Town { get; set; }
        public int? Age { get; set; }
        public string Education { get; set; }
        public string Employment { get; set; }
        public string Occupation { get; set; }
        public int? EmploymentPeriod { get; set; }
        public int? TotalEmployedYears { get; set; }
        public int? Dependents { get; set; }
        public string MaritalStatus { get; set; }
        public DateTime? CreditCheckDate { get; set; }
        /// <summary>
        /// Drives IncomeGroup; when this is null, IncomeGroup returns Undefined.
        /// </summary>
        public double? MonthlyHouseholdIncome { get; set; }
        public double? MonthlyHouseholdExpenses { get; set; }
        /// <summary>
        /// Set on its own; nothing here derives it from MonthlyHouseholdIncome and
        /// MonthlyHouseholdExpenses. Drives AvailableIncomeGroup.
        /// </summary>
        public double? AvailableIncome { get; set; }
        public double? DebtToIncomeRatio { get; set; }
        public double? OutstandingBadDebts { get; set; }
        public DateTime? LastBadDebtTime { get; set; }
        public string BorrowerType { get; set; }
        /// <summary>
        /// Tests the bands from lowest to highest and returns the first match. Each band is open at
        /// its lower edge and closed at its upper edge, so 500 gives 300&lt;income&lt;=500 while
        /// 500.01 gives 500&lt;income&lt;=750. Band widths grow as income rises, from 250 up to
        /// 1000. The labels are plain strings, so renaming one changes every grouping keyed on it.
        /// </summary>
        public string IncomeGroup
        {
            get
            {
                // A missing income gives Undefined rather than falling into the lowest band.
                if (MonthlyHouseholdIncome.HasValue)
                {
                    // Reads .Value here; the later tests compare the nullable directly, which
                    // gives the same result because HasValue has already been checked.
                    if (MonthlyHouseholdIncome.Value < 300)
                    {
                        return "<300";
                    }
                    else if (MonthlyHouseholdIncome > 300 && MonthlyHouseholdIncome <= 500)
                    {
                        return "300<income<=500";
                    }
                    else if (MonthlyHouseholdIncome > 500 && MonthlyHouseholdIncome <= 750)
                    {
                        return "500<income<=750";
                    }
                    else if (MonthlyHouseholdIncome > 750 && MonthlyHouseholdIncome <= 1000)
                    {
                        return "750<income<=1000";
                    }
                    else if (MonthlyHouseholdIncome > 1000 && MonthlyHouseholdIncome <= 1250)
                    {
                        return "1000<income<=1250";
                    }
                    else if (MonthlyHouseholdIncome > 1250 && MonthlyHouseholdIncome <= 1500)
                    {
                        return "1250<income<=1500";
                    }
                    else if (MonthlyHouseholdIncome > 1500 && MonthlyHouseholdIncome <= 2000)
                    {
                        return "1500<income<=2000";
                    }
                    else if (MonthlyHouseholdIncome > 2000 && MonthlyHouseholdIncome <= 2500)
                    {
                        return "2000<income<=2500";
                    }
                    else if (MonthlyHouseholdIncome > 2500 && MonthlyHouseholdIncome <= 3000)
                    {
                        return "2500<income<=3000";
                    }
                    else if (MonthlyHouseholdIncome > 3000 && MonthlyHouseholdIncome <= 4000)
                    {
                        return "3000<income<=4000";
                    }
                    else if (MonthlyHouseholdIncome > 4000 && MonthlyHouseholdIncome <= 5000)
                    {
                        return "4000<income<=5000";
                    }
                    else if (MonthlyHouseholdIncome > 5000)
                    {
                        return "income>5000";
                    }
                    else return "Undefined";
                }
                else
                {
                    return "Undefined";
                }
            }
        }
        /// <summary>
        /// Uses the same band edges and labels as IncomeGroup but applies them to AvailableIncome,
        /// so both groupings line up when compared. Because the bands are written out twice,
        /// changing them in one property leaves the other unchanged, and the labels still read
        /// income.
        /// </summary>
        public string AvailableIncomeGroup
        {
            get
            {
                // A null AvailableIncome gives Undefined.
                if (AvailableIncome.HasValue)
                {
                    if (AvailableIncome.Value < 300)
                    {
                        return "<300";
                    }
                    else if (AvailableIncome > 300 && AvailableIncome <= 500)
                    {
                        return "300<income<=500";
                    }
                    else if (AvailableIncome > 500 && AvailableIncome <= 750)
                    {
                        return "500<income<=750";
                    }
                    else if (AvailableIncome > 750 && AvailableIncome <= 1000)
                    {
                        return "750<income<=1000";
                    }
                    else if (AvailableIncome > 1000 && AvailableIncome <= 1250)
                    {
                        return "1000<income<=1250";
                    }
                    else if (AvailableIncome > 1250 && AvailableIncome <= 1500)
                    {
                        return "1250<income<=1500";
                    }
                    else if (AvailableIncome > 1500 && AvailableIncome <= 2000)
                    {
                        return "1500<income<=2000";
                    }
                    else if (AvailableIncome > 2000 && AvailableIncome <= 2500)
                    {
                        return "2000<income<=2500";
                    }
                    else if (AvailableIncome > 2500 && AvailableIncome <= 3000)
                    {
                        return "2500<income<=3000";
                    }
                    else if (AvailableIncome > 3000 && AvailableIncome <= 4000)
                    {
                        return "3000<income<=4000";
                    }
                    else if (AvailableIncome > 4000 && AvailableIncome <= 5000)
                    {
                        return "4000<income<=5000";
                    }
                    else if (AvailableIncome > 5000)
                    {
                        return "income>5000";
                    }
                    else return "Undefined";
                }
                else
                {
                    return "Undefined";
                }
            }
        }
    }
}
