/*
 * Hosts the new-investor wizard. After its XAML content loads, the constructor hands the first
 * slide a reference to this wizard.
 */
using System.Windows;
using System.Windows.Controls;

namespace DordeRo.UX.CustomControls.Wizards.NewInvestor
{
    /// <summary>
    /// Interaction logic for Wizard.xaml
    /// </summary>
    public partial class Wizard : UserControl
    {
        public Wizard()
        {
            InitializeComponent();
            InitSlides();
        }

        private void InitSlides()
        {
            Slide1.Initialize(this);
        }
    }
}
