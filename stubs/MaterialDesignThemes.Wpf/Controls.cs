// Stand-in for MaterialDesignThemes.Wpf's PackIcon, TimePicker, Badged and HintAssist (not served here): plain
// properties, no rendering logic.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace MaterialDesignThemes.Wpf
{
    /// <summary>
    /// Unlike MaterialDesignThemes, where these members are dependency properties, everything here
    /// except Badge and Hint is a plain CLR property. A XAML binding on any of them therefore fails
    /// in this stub.
    /// </summary>
    public enum PackIconKind
    {
        Plus,
        Circle
    }

    public class PackIcon : Control
    {
        public PackIconKind Kind { get; set; }
    }

    public class TimePicker : Control
    {
        public DateTime? SelectedTime { get; set; }

        public bool Is24Hours { get; set; }
    }

    public enum BadgePlacementMode
    {
        BottomRight
    }

    public enum ColorZoneMode
    {
        Custom
    }

    public class Badged : ContentControl
    {
        // A dependency property: the XAML binds it.
        public static readonly DependencyProperty BadgeProperty =
            DependencyProperty.Register("Badge", typeof(object), typeof(Badged));

        public object Badge
        {
            get { return GetValue(BadgeProperty); }
            set { SetValue(BadgeProperty, value); }
        }

        public BadgePlacementMode BadgePlacementMode { get; set; }

        public ColorZoneMode BadgeColorZoneMode { get; set; }

        public Brush BadgeBackground { get; set; }

        public Brush BadgeForeground { get; set; }
    }

    public static class HintAssist
    {
        public static readonly DependencyProperty HintProperty =
            DependencyProperty.RegisterAttached("Hint", typeof(object), typeof(HintAssist));

        public static void SetHint(DependencyObject element, object value)
        {
            element.SetValue(HintProperty, value);
        }

        public static object GetHint(DependencyObject element)
        {
            return element.GetValue(HintProperty);
        }
    }
}
