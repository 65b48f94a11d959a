/*
 * WPF user control loaded from its XAML by InitializeComponent; its Initialize method has an empty
 * body, so calling it changes nothing.
 */
namespace DordeRo.UX.Views
{
  using System.Windows.Controls;

  /// <summary>
  /// Interaction logic for ViewFundAssetsOpenPositions.xaml
  /// </summary>
  public partial class ViewFundAssetsOpenPositions : UserControl
  {
    public ViewFundAssetsOpenPositions()
    {
      InitializeComponent();
    }

    public void Initialize()
    {
    }
  }
}
