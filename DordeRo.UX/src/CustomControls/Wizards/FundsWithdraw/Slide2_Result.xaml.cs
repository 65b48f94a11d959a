/*
 * Builds the withdrawal wizard's result slide from its XAML, adding no logic beyond
 * InitializeComponent.
 */
using System.Windows;
using System.Windows.Controls;
using DordeRo.UX.Helpers;

namespace DordeRo.UX.CustomControls.Wizards.FundsWithdraw
{
    /// <summary>
    /// Interaction logic for Slide2_Result.xaml
    /// </summary>
    public partial class Slide2_Result : UserControl
    {
        public Slide2_Result()
        {
            InitializeComponent();
        }
    }
}
