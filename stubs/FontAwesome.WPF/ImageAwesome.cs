// Stand-in for FontAwesome.WPF (not served here): ImageAwesome as a plain Image, no icon rendering.
using System.Windows.Controls;

namespace FontAwesome.WPF
{
    public class ImageAwesome : Image
    {
    }
}
