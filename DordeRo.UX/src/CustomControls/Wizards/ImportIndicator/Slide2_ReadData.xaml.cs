/*
 * Second slide of the import wizard. It takes the settings Slide1 stored on the shared Wizard, has
 * FileReader parse the breadth CSV, and merges the result into the bars of the wizard's
 * Instrument. It reports each outcome through the labels and the Finish and Back buttons. On every
 * path it ends by having the instrument re-collect its indicators and notifying the main data's
 * observers.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DordeRo.Domain.Analysis.TechnicalAnalysis.TAIndicators;
using DordeRo.Domain.Brokers.UnifiedData;
using DordeRo.Domain.Data;
using DordeRo.Domain.Enums;
using DordeRo.Domain.Helpers;
using DordeRo.Domain.Inheritance;
using DordeRo.UX.Helpers;

namespace DordeRo.UX.CustomControls.Wizards.ImportIndicator
{
    public partial class Slide2_ReadData : UserControl
    {
        private Wizard ParentWizard { get; set; }

        public Slide2_ReadData()
        {
            InitializeComponent();
        }

        internal void Initialize(Wizard parent)
        {
            ParentWizard = parent;
        }

        /// <summary>
        /// Only TASBreadth is handled; other types do nothing.
        /// </summary>
        internal void ReadDataCsv(Indicators type)
        {
            switch (type)
            {
                case Indicators.TASBreadth:
                    ReadBreadthCsv();
                    break;
            }
        }

        /// <summary>
        /// Reads the breadth CSV with the settings collected on Slide1, then replaces the
        /// TASBreadth indicators on every bar of the instrument's main timeframe with the imported
        /// one of the same date. Finish is enabled only on success.
        /// </summary>
        internal void ReadBreadthCsv()
        {
            // An 'as' cast, so missing settings or settings of another type give null and lead to
            // the settings failure branch.
            IndicatorImportBreadthSettings settings = ParentWizard.Settings as IndicatorImportBreadthSettings;
            // Starts in the failure state, with Finish off and Back shown so the user can return
            // to Slide1. Only the success branch reverses this.
            BtnFinish.IsEnabled = false;
            BtnBack.Visibility = Visibility.Visible;

            if (settings != null)
            {
                LblInfo.Text = @"Reading CSV File";
                LblError.Text = string.Empty;
                ProgressSpinner.Value = 0;

                string errorMessage;
                // A null list means the read failed; errorMessage may then be empty, which is
                // shown as "Unknown error".
                System.Collections.Generic.List<TAIndicator> importedIndicators = FileReader.ReadIndicatorBreadthCsv(settings, out errorMessage);
                ProgressSpinner.Value = 100;
                if (importedIndicators != null)
                {
                    Instrument updatedInstrument = ParentWizard.Instrument;

                    foreach (OHLCEntry entry in ((IInstrument)updatedInstrument).MainTFData.Data)
                    {
                        // Existing breadth entries are removed first, so re-importing replaces
                        // them. A bar with no imported row of its date ends up with no breadth
                        // indicator at all.
                        var indicatorsToBeRemoved = entry.Indicators.Where(x => x.Value.Type == Indicators.TASBreadth).Select(y => y.Key);
                        foreach (string key in indicatorsToBeRemoved)
                        {
                            TAIndicator indicatorToBeRemoved;
                            entry.Indicators.TryRemove(key, out indicatorToBeRemoved);
                        }
                        // Values[3] holds the breadth date, as TASBreadthFromServers matches it.
                        TAIndicator imported = importedIndicators.FirstOrDefault(x => (DateTime)x.Values[3] == entry.Date);
                        // If several imported rows share a date, only the first is attached.
                        if (imported != null) entry.AddIndicator(imported);
                    }

                    LblInfo.Text = @"Data successfully imported";
                    BtnFinish.IsEnabled = true;
                    // Back is hidden after success because the bars have already been changed.
                    BtnBack.Visibility = Visibility.Hidden;
                }
                else
                {
                    LblInfo.Text = @"FAILED - Error reading CSV File...";
                    if (!string.IsNullOrEmpty(errorMessage))
                    {
                        LblError.Text = errorMessage;
                    }
                    else
                    {
                        LblError.Text = @"Unknown error";
                    }
                }
            }
            else
            {
                LblInfo.Text = @"FAILED - There seems to be an error with the settings";
                LblError.Text = "Settings undefined";
            }

            ((IInstrument)ParentWizard.Instrument).CollectAvailableIndicators();

            // Together with the indicator re-collection above, this runs after success and after
            // failure alike, so observers of the main data are notified either way.
            MainWindowManipulator mainWin = new MainWindowManipulator();
            ((IObservable)mainWin.GetMainData()).Notify();
        }
    }
}
