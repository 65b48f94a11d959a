/*
 * Runs the last step of a dataset-import wizard. It reads the parent wizard's settings as CSV
 * import settings and reads the file into an instrument. On success it stores the instrument in
 * the database, copies back the id the database assigns, and adds the instrument to the main
 * window. Initialize must be called first so that ParentWizard is set.
 */
using DordeRo.Domain.Data;
using DordeRo.Domain.Helpers;
using DordeRo.UX.Helpers;
using System.Windows;
using System.Windows.Controls;

namespace DordeRo.UX.CustomControls.Wizards.NewDataset
{
    /// <summary>
    /// Interaction logic for Slide4_ReadData.xaml
    /// </summary>
    public partial class Slide4_ReadData : UserControl
    {
        private Wizard ParentWizard { get; set; }

        public Slide4_ReadData()
        {
            InitializeComponent();
        }

        internal void Initialize(Wizard parent)
        {
            this.ParentWizard = parent;
        }

        internal void ReadDataCsv()
        {
            // "as" gives null when the settings are not CSV settings, which leads to the "Settings
            // undefined" branch.
            DataImportSettingsCsv settings = this.ParentWizard.Settings as DataImportSettingsCsv;

            // Finish starts disabled and Back visible, so a failed read leaves the user able to go
            // back; only success changes both.
            this.BtnFinish.IsEnabled = false;
            this.BtnBack.Visibility = Visibility.Visible;
            if (settings != null)
            {
                this.LblInfo.Text = "Reading CSV File";
                this.LblError.Text = string.Empty;
                this.ProgressSpinner.Value = 0;

                // The cleaned symbol is written back into the shared settings object, not a local
                // copy.
                settings.Symbol = Common.RemoveSpecialCharacters(settings.Symbol);


                string error;
                // A null instrument means the read failed, and error may then hold the reason.
                var instrument = FileReader.ReadCsv(ParentWizard.Log, settings, out error);
                this.ProgressSpinner.Value = 100;



                if (instrument != null)
                {
                    this.LblInfo.Text = "Data successfully imported";

                    this.BtnFinish.IsEnabled = true;
                    this.BtnBack.Visibility = Visibility.Collapsed;



                    var wndManipulator = new MainWindowManipulator();

                    wndManipulator.GetDatabase().AddInstrument(instrument);
                    // The id is looked up only after AddInstrument, so the instrument is already
                    // stored when it is requested.
                    instrument.DatabaseId = wndManipulator.GetDatabase().GetInstrumentId(instrument);

                    wndManipulator.AddInstrument(instrument);

                }
                else
                {
                    this.LblInfo.Text = "FAILED - Error reading CSV File...";
                    if (!string.IsNullOrEmpty(error))
                    {
                        this.LblError.Text = error;
                    }
                    else
                    {
                        this.LblError.Text = "Unknown error";
                    }
                }
                
            }
            else
            {
                this.LblInfo.Text = "FAILED - There seems to be an error with the settings";
                this.LblError.Text = "Settings undefined";

            }
        }
    }
}
