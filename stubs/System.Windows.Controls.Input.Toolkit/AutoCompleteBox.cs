// Stand-in for the WPF Toolkit's AutoCompleteBox (System.Windows.Controls.Input.Toolkit, not served here): the members
// DordeRo calls, no rendering logic.
using System.Collections;

namespace System.Windows.Controls
{
    public delegate bool AutoCompleteFilterPredicate<T>(string search, T item);

    public class AutoCompleteBox : Control
    {
        public static readonly RoutedEvent SelectionChangedEvent = EventManager.RegisterRoutedEvent(
            "SelectionChanged", RoutingStrategy.Bubble, typeof(SelectionChangedEventHandler), typeof(AutoCompleteBox));

        public event SelectionChangedEventHandler SelectionChanged
        {
            add { AddHandler(SelectionChangedEvent, value); }
            remove { RemoveHandler(SelectionChangedEvent, value); }
        }

        public IEnumerable ItemsSource { get; set; }
        public string ValueMemberPath { get; set; }
        public AutoCompleteFilterPredicate<object> ItemFilter { get; set; }
        /// <summary>
        /// Setting SelectedItem raises no SelectionChanged event in this stub, unlike the toolkit
        /// control, which raises that event when its selection changes.
        /// </summary>
        public object SelectedItem { get; set; }
    }
}
