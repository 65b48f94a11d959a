/*
 * First wizard slide: it keeps the parent Wizard given to Initialize, which must be called before
 * Next is clicked. On Next, it clears Slide2's placeholder and, only when the file option is
 * checked, loads Slide2's CSV file view.
 */
using System.Windows;
using System.Windows.Controls;

namespace DordeRo.UX.CustomControls.Wizards.NewDataset
{
    /// <summary>
    /// Interaction logic for Slide1_Source.xaml
    /// </summary>
    public partial class Slide1_Source : UserControl
    {
        private Wizard ParentWizard { get; set; }
        public Slide1_Source()
        {
            InitializeComponent();
        }

        internal void Initialize(Wizard parent)
        {
            ParentWizard = parent;
        }

        private void BtnNext_OnClick(object sender, RoutedEventArgs e)
        {
            ParentWizard.Slide2.ContentPlaceholder.Content = null;
            if (RBFile.IsChecked == true)
            {
                ParentWizard.Slide2.SetViewFileCsv();
            }
        }
    }
}
