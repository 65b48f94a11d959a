// Stand-in for the MaterialDesignThemes.Wpf control library (not served here): plain WPF types with the members
// DordeRo calls, no rendering logic. WPF does not run under Mono; this only lets the XAML and code compile.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://materialdesigninxaml.net/winfx/xaml/themes", "MaterialDesignThemes.Wpf")]

namespace MaterialDesignThemes.Wpf
{
    public class Card : ContentControl
    {
        public double UniformCornerRadius { get; set; }
    }
}
