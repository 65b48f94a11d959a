/*
 * Hosts the funds-add wizard: the constructor builds the XAML content, which creates Slide1,
 * before passing itself to that slide, and Investor stays null until Initialize is called.
 */
using DordeRo.Domain.Data;
using System.Windows.Controls;

namespace DordeRo.UX.CustomControls.Wizards.FundsAdd
{
    /// <summary>
    /// Interaction logic for Wizard.xaml
    /// </summary>
    public partial class Wizard : UserControl
    {
        public Investor Investor { get; set; }

        public Wizard()
        {
            InitializeComponent();

            InitSlides();
        }

        public void Initialize(Investor investor)
        {
            Investor = investor;
        }


        private void InitSlides()
        {
            Slide1.Initialize(this);
        }
    }
}
