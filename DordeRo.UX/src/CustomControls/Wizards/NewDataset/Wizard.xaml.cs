/*
 * Hosts the four wizard slides, gives each a reference to this wizard during construction, and
 * holds the log and import settings they share; Log stays null until Initialize is called after
 * construction.
 */
using System.Windows.Controls;
using DordeRo.Domain.Helpers;
using DordeRo.Domain.Inheritance;

namespace DordeRo.UX.CustomControls.Wizards.NewDataset
{
    public partial class Wizard : UserControl
    {
        public DataImportSettings Settings { get; set; }
        public LogMessenger Log { get; set; }

        public Wizard()
        {
            InitializeComponent();
            InitSlides();
        }

        public void Initialize(LogMessenger log)
        {
            Log = log;
        }

        private void InitSlides()
        {
            Slide1.Initialize(this);
            Slide2.Initialize(this);
            Slide3.Initialize(this);
            Slide4.Initialize(this);
        }
    }
}
