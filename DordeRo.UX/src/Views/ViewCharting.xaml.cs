/*
 * Wires up the tabbed charting view: MainWindowManipulator supplies the supported brokers and the
 * log, the backtester tab gets the log, and the Kraken and InteractiveBrokers tabs each get the
 * broker with the matching Id.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using DordeRo.Domain.Enums;
using DordeRo.UX.Helpers;

namespace DordeRo.UX.Views {
    /// <summary>
    /// Interaction logic for ViewCharting.xaml
    /// </summary>
    public partial class ViewCharting : UserControl {
        public ViewCharting() {
            InitializeComponent();
        }
       
        public void Initialize() {

            MainWindowManipulator assistant = new MainWindowManipulator();
            List<DordeRo.Domain.Inheritance.Broker> brokers = assistant.GetSupportedBrokers();

            Backtester.Initialize(assistant.GetLog());
           
           
           // SingleOrDefault passes null when no broker has that Id, and throws if more than one
           // does.
           Kraken.Initialize(brokers.SingleOrDefault(x => x.BrokerId == BrokerIds.Kraken));
           InteractiveBrokers.Initialize(brokers.SingleOrDefault(x => x.BrokerId == BrokerIds.InteractiveBrokers));


            List<object> itemsToRemove = new List<object>();
            
            foreach(var item in itemsToRemove) {
                this.Tabs.Items.Remove(item);
            }

        }
    }
}
