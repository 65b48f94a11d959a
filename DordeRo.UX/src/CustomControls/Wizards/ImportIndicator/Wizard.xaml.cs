/*
 * Hosts the two import slides and holds their shared state: the settings Slide1 collects, the
 * instrument Slide2 updates, and the log the file dialog uses.
 */
using System.Windows.Controls;
using DordeRo.Domain.Brokers.UnifiedData;
using DordeRo.Domain.Helpers;
using DordeRo.Domain.Inheritance;
using DordeRo.UX.Helpers;

namespace DordeRo.UX.CustomControls.Wizards.ImportIndicator
{
    public partial class Wizard : UserControl
    {
        public IndicatorImportSettings Settings { get; set; }
        public Instrument Instrument { get; set; }
        public LogMessenger Log { get; set; }

        public Wizard()
        {
            InitializeComponent();
        }

        internal void Initialize(Instrument instrument, LogMessenger log)
        {
            Log = log;
            MainWindowManipulator mainWindowManipulator = new MainWindowManipulator();
            // The instrument is looked up by Id through the main window rather than taken from the
            // argument.
            Instrument = mainWindowManipulator.GetInstrumentById(((IInstrument)instrument).Id);
            // Slides are initialized last, after Log and Instrument are set.
            InitSlides();
        }

        private void InitSlides()
        {
            Slide1.Initialize(this);
            Slide2.Initialize(this);
        }
    }
}
