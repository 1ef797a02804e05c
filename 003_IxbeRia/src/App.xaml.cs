using System.Windows;

namespace IxbeRia
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// Wired to Exit in App.xaml; removing it breaks the build.
        /// </summary>
        void Application_Exit(object sender, ExitEventArgs e)
        {
        }
    }
}
