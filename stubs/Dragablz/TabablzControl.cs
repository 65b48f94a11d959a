// Stand-in for the Dragablz tab control library (not served here): a plain TabControl with the member DordeRo's XAML
// sets, no dragging or rendering logic. Both XAML namespaces reach it (the URI below and clr-namespace:Dragablz).
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://dragablz.net/winfx/xaml/dragablz", "Dragablz")]

namespace Dragablz
{
    public class TabablzControl : TabControl
    {
        public object HeaderSuffixContent { get; set; }
    }
}
