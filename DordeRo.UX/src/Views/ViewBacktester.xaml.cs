/*
 * Hosts a Backtester and a BacktesterOptimizer that both log to the LogMessenger given to
 * Initialize.
 */
using System.Windows.Controls;
using DordeRo.Domain.Helpers;
using DordeRo.Domain.StrategyExecution;

namespace DordeRo.UX.Views
{
    public partial class ViewBacktester : UserControl
    {
        public Backtester Backtester { get; set; }
        public BacktesterOptimizer BacktesterOptimizer { get; set; }

        public ViewBacktester()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Both engines are assigned before ViewSettings is initialized with this view, so they are
        /// already set when it receives it.
        /// </summary>
        public void Initialize(LogMessenger log)
        {
            Backtester = new Backtester(log);
            BacktesterOptimizer = new BacktesterOptimizer(log);
            ViewSettings.Initialize(this);
        }
    }
}
