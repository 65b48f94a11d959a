using System.Windows;
using System.Windows.Controls;

namespace DordeRo.UX.Views
{
    /// <summary>
    /// Interaction logic for ViewHelp.xaml
    /// </summary>
    public partial class ViewHelp : UserControl
    {
        /// <summary>
        /// Both help tabs reuse ViewHelpReportBug, so bug reports and contact requests share one
        /// form.
        /// </summary>
        public ViewHelp()
        {
            InitializeComponent();
        }
    }
}
