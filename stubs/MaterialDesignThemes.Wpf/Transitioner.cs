// Stand-in for MaterialDesignThemes.Wpf's Transitioner and TransitionerSlide (not served here): plain, no
// transitions; the move commands have no handler.
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace MaterialDesignThemes.Wpf
{
    public class Transitioner : Selector
    {
        public static RoutedCommand MoveNextCommand { get; } = new RoutedCommand();

        public static RoutedCommand MovePreviousCommand { get; } = new RoutedCommand();
    }

    public class TransitionerSlide : ContentControl
    {
    }
}
