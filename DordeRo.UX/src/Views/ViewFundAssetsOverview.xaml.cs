/*
 * WPF user control whose Initialize forwards to the CardOverview element declared in its XAML.
 */
namespace DordeRo.UX.Views
{
  using System.Windows.Controls;

  /// <summary>
  /// Interaction logic for ViewFundAssetsOverview.xaml
  /// </summary>
  public partial class ViewFundAssetsOverview : UserControl
  {
    public ViewFundAssetsOverview()
    {
      InitializeComponent();
    }

    public void Initialize()
    {
      // Runs only when a caller invokes Initialize, not during construction.
      CardOverview.Initialize();
    }
  }
}
