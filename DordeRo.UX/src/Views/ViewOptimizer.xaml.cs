/*
 * Hosts a BacktesterOptimizer that is built in Initialize with the given LogMessenger.
 */
using System.Windows.Controls;
using DordeRo.Domain.Helpers;
using DordeRo.Domain.StrategyExecution;

namespace DordeRo.UX.Views
{
    public partial class ViewOptimizer : UserControl
    {
        public BacktesterOptimizer BacktesterOptimizer { get; set; }

        public ViewOptimizer()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The optimizer is created before ViewOptimizerSettings is initialized with this view, so
        /// it already exists then.
        /// </summary>
        public void Initialize(LogMessenger log)
        {
            BacktesterOptimizer = new BacktesterOptimizer(log);
            ViewOptimizerSettings.Initialize(this);
        }
    }
}
