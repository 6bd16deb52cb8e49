using System.Windows;

namespace ADWebIntegration
{
    /// <summary>
    /// The program's start: its first argument (an adfirma: link, a URL, a file path or the
    /// instructions themselves) goes to GlobalVars.ArgumentoApp before MainWindow opens.
    /// </summary>
    public partial class App : Application
    {
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            GlobalVars.ArgumentoApp = e.Args.Length > 0 ? e.Args[0] : "";
        }
    }
}
