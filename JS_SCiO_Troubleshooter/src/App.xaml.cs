using System.Windows;

namespace JS_SCiO_Troubleshooter
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
    }
}
