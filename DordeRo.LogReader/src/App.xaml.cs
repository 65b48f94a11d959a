using System.Windows;

namespace DordeRo.LogReader;

/// <summary>
/// Interaction logic for App.xaml
/// </summary>
public partial class App : Application
{

}
