using JS_SCiO_Troubleshooter.ViewModels;
using System.Windows;

namespace JS_SCiO_Troubleshooter.Views
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }
    }
}
