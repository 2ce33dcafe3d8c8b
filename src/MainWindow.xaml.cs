using System.Windows;

namespace Lornelio.Launcher
{
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            // Loads the XAML layout; named controls stay null until this runs.
            InitializeComponent();
        }
    }
}
