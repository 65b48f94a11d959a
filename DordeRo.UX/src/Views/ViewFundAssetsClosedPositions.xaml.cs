/*
 * WPF user control whose Initialize call forwards setup to its CardClosedPositions element.
 */
namespace DordeRo.UX.Views
{
  using System.Windows.Controls;

  /// <summary>
  /// Interaction logic for ViewFundAssetsClosedPositions.xaml
  /// </summary>
  public partial class ViewFundAssetsClosedPositions : UserControl
  {
    public ViewFundAssetsClosedPositions()
    {
      InitializeComponent();
    }

    public void Initialize()
    {
      // Not run by the constructor; callers must call Initialize separately.
      CardClosedPositions.Initialize();
    }
  }
}
