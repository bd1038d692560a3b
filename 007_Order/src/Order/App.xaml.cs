/*
 * Captures the UI dispatcher at startup and marks unhandled dispatcher exceptions as handled.
 */
using System.Windows;
using System.Windows.Threading;
using I4Framework;

namespace Order
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        public App()
            : base()
        {
            Common.DispatcherHelper.Initialize();
        }

        public void App_DispatcherUnhandledException(object sender, DispatcherUnhandledExceptionEventArgs e)
        {
            // Setting Handled stops WPF from ending the app; nothing is logged here.
            e.Handled = true;
        }
    }
}
