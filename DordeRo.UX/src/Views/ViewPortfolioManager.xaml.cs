namespace DordeRo.UX.Views
{
  using System.Collections.Generic;
  using System.Linq;
  using System.Windows;
  using System.Windows.Controls;
  using DordeRo.Domain.Enums;
  using DordeRo.Domain.Inheritance;
  using DordeRo.UX.Helpers;

  /// <summary>
  /// Interaction logic for ViewPortfolioManager.xaml
  /// </summary>
  public partial class ViewPortfolioManager : UserControl
  {
    public ViewPortfolioManager()
    {
      InitializeComponent();
    }

    #region Public Methods

    /// <summary>
    /// Needs Application.Current, since the broker list is fetched through its dispatcher.
    /// </summary>
    public void Initialize()
    {
      var helper = new MainWindowManipulator();
      var brokers = new List<Broker>();

      // this view will enable us to connect multiple new brokers to our application 

      //Here we can already check which brokers are supported
      Application.Current.Dispatcher.Invoke(delegate
      {
        // Invoke blocks until this runs on the UI thread, so the list is filled before the lookups
        // below.
        brokers = helper.GetSupportedBrokers();
      });

      //// initialize the backtest back
      Backtester.Initialize();

      ////// we are initializing a pm card everytime this view is created
      Oanda.Initialize(brokers.SingleOrDefault(x => x.BrokerId == BrokerIds.OANDA));
      InteractiveBrokers.Initialize(brokers.SingleOrDefault(x => x.BrokerId == BrokerIds.InteractiveBrokers));
      // An editor gets null when its broker is unsupported; SingleOrDefault throws if two brokers
      // share a BrokerId.
      Kraken.Initialize(brokers.SingleOrDefault(x => x.BrokerId == BrokerIds.Kraken));

      var unwanted_tabs = new List<object>();

      //Now finally we can remove all unwanted tabitems
      foreach (var tab_item in unwanted_tabs)       
      {
        Tabs.Items.Remove(tab_item);
      }
    }
    #endregion Public Methods
  }
}
