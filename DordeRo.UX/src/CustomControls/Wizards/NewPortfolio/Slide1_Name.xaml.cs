/*
 * First page of the new-portfolio wizard. Next is enabled only while the name box has text.
 * Clicking Next writes the name into the parent wizard's settings and asks the second slide to
 * create the portfolio.
 */
using System.Windows;
using System.Windows.Controls;

namespace DordeRo.UX.CustomControls.Wizards.NewPortfolio
{
    /// <summary>
    /// Interaction logic for Slide1_Name.xaml
    /// </summary>
    public partial class Slide1_Name : UserControl
    {

        private Wizard ParentWizard { get; set; }

        public Slide1_Name()
        {
            InitializeComponent();
        }

        internal void Initialize(Wizard parent)
        {
            this.ParentWizard = parent;
            // Sets the button state for whatever text the box already holds when the slide is
            // attached.
            this.TryEnableNext();
        }

        private void BtnNext_OnClick(object sender, RoutedEventArgs e)
        {
            this.ParentWizard.Settings.Name = this.TbxName.Text;

            this.ParentWizard.Slide2.CreatePortfolio();
        }

        private void TryEnableNext()
        {
            if (!string.IsNullOrEmpty(this.TbxName.Text))
            {
                this.BtnNext.IsEnabled = true;
            }
            else
            {
                this.BtnNext.IsEnabled = false;
            }
        }

        private void TbxName_OnTextChanged(object sender, TextChangedEventArgs e)
        {
            this.TryEnableNext();
        }
    }
}
