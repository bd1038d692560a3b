// Stands in for the platform's shell: starts the project's own Order.App with the parts' strings, the theme and the main window.
using System;
using System.Windows;

namespace Host
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            var app = new Order.App();
            app.InitializeComponent();
            app.Resources.MergedDictionaries.Add(Load("Host;component/Theme.xaml"));
            foreach (var part in new[] { "TechOrder2", "KeyTrader", "TechTrader", "TechLine", "TechApp", "Order" })
                app.Resources.MergedDictionaries.Add(Load(part + ";component/Strings.xaml"));
            app.ShutdownMode = ShutdownMode.OnMainWindowClose;
            app.Run(new MainWindow());
        }

        static ResourceDictionary Load(string path) => new ResourceDictionary { Source = new Uri("pack://application:,,,/" + path) };
    }
}
