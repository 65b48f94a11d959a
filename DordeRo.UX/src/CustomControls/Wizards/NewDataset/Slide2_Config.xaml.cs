/*
 * Wizard slide that shows a file settings view in its placeholder and, when Next is clicked, hands
 * the settings that view collects to the parent wizard. Initialize and SetViewFileCsv must both
 * run before Next is clicked, since the click reads ParentWizard and View.
 */
using DordeRo.UX.CustomControls.Wizards.NewDataset.Views;
using DordeRo.UX.Domain.Inheritance;
using System.Windows;
using System.Windows.Controls;

namespace DordeRo.UX.CustomControls.Wizards.NewDataset
{
    /// <summary>
    /// Interaction logic for Slide2_Config.xaml
    /// </summary>
    public partial class Slide2_Config : UserControl
    {
        public Wizard ParentWizard { get; set; }

        private IDataImportSlideView View { get; set; }

        private ViewSlide2File ViewFile { get; set; }

        public Slide2_Config()
        {
            InitializeComponent();
            // The file view is built once per slide and is given this slide.
            ViewFile = new ViewSlide2File(this);
        }

        internal void Initialize(Wizard parent)
        {
            this.ParentWizard = parent;
        }

        internal void SetViewFileCsv()
        {
            this.View = this.ViewFile;
            this.SetView();
        }

        private void SetView()
        {
            this.ContentPlaceholder.Content = this.ViewFile;
            // Next starts disabled and is turned on only when the file view reports it can
            // proceed.
            this.BtnNext.IsEnabled = false;

            if (this.ViewFile.IsNextEnabled())
                this.BtnNext.IsEnabled = true;
        }

        private void BtnNext_OnClick(object sender, RoutedEventArgs e)
        {
            ParentWizard.Settings = this.View.CollectSettings();
        }
    }
}
