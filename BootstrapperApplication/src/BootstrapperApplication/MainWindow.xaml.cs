using System.Windows;

namespace BootstrapperApplication
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow(MainWindowViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
            // The window lives on the BA's dispatcher: shutting it down lets Run go on to Engine.Quit.
            Closed += (sender, e) => Dispatcher.InvokeShutdown();
        }
    }
}
