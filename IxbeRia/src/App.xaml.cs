using System.Windows;

namespace IxbeRia
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// The window's layout is built in code (MainWindow.InitializeComponent), so it is started here.
        /// </summary>
        void Application_Startup(object sender, StartupEventArgs e)
        {
            new MainWindow().Show();
        }

        /// <summary>
        /// Wired to Exit in App.xaml; removing it breaks the build.
        /// </summary>
        void Application_Exit(object sender, ExitEventArgs e)
        {
        }
    }
}
