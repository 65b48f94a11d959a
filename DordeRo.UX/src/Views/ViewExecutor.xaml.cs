/*
 * Hosts one executor: the constructor builds its Executor from the embedded settings control, and
 * Initialize hands that control this view and an index.
 */
using System.Windows.Controls;
using DordeRo.Domain.StrategyExecution;
using DordeRo.Domain.Inheritance;

namespace DordeRo.UX.Views
{
	/// <summary>
	/// Interaction logic for ViewExecutor.xaml
	/// </summary>
	public partial class ViewExecutor
	{		
		internal Broker? ActiveBroker { get; set; }
		internal Executor Executor { get; set; }

		public ViewExecutor ()
		{
			InitializeComponent();
			Executor = new Executor(ViewSettings as ExecutorSettingsControl);			
		}
		public void Initialize (int executorIndex)
		{			
			ViewSettings.Initialize(this, executorIndex);
		}
	}
}
