/*
 * User control base with settable references to a progress bar, worker and label.
 */
using System.Windows.Controls;

namespace DordeRo.Domain.Inheritance
{
    public class BacktesterSettingsControl : UserControl
    {
        public ProgressBar Progress { get; set; }
        public AbortableBackgroundWorker BacktesterWorker { get; set; }
        public TextBlock InfoLabel { get; set; }
    }
}
