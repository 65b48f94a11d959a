// Stand-in for MaterialDesignThemes.Wpf's DialogHost (not served here): plain, no rendering; Show hands the content
// to nothing and returns a finished task, the close command has no handler.
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Input;

namespace MaterialDesignThemes.Wpf
{
    public class DialogHost : ContentControl
    {
        public static RoutedCommand CloseDialogCommand { get; } = new RoutedCommand();

        public object Identifier { get; set; }

        public static Task<object> Show(object content, object dialogIdentifier)
        {
            return Task.FromResult<object>(null);
        }
    }
}
