/*
 * Abstract settings control exposing start/stop buttons and a window manipulator. Subclasses build
 * ExecutorSettings in CollectSettings, which is given a LogMessenger.
 */
using DordeRo.Domain.Data;
using DordeRo.Domain.Helpers;
using System.Windows.Controls;

namespace DordeRo.Domain.Inheritance
{
    public abstract class ExecutorSettingsControl : UserControl
    {
        public IMainWindowManipulator WindowManipulator { get; set; }

        public Button StartButton { get; set; }
        public Button StopButton { get; set; }

        public abstract ExecutorSettings CollectSettings(LogMessenger log);
    }
}
