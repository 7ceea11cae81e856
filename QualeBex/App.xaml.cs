/*
 * Runs the base startup, then the IoC setup, and only after that creates, registers and shows the
 * main window.
 */
using System.Windows;

namespace QualeBex
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            Core.IoC.Setup();

            Current.MainWindow = new MainWindow();

            Current.MainWindow.Show();
        }
    }
}
