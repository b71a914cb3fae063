using System;
using System.Windows;
using Rendario.Infra.LogViewer.Classes;

namespace Rendario.Infra.LogViewer
{
    /// <summary>
    /// The start: reads the settings and opens the main window with the command line.
    /// </summary>
    public partial class App : Application
    {
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            if (CommandLineManager.CheckHelpRequest(e.Args))
            {
                Shutdown();
                return;
            }

            // The read values are applied to a new instance, so applying them saves nothing and
            // a missing column list gets the default columns.
            var settings = new LogViewerSettings();
            try
            {
                settings.ApplySettings(LogViewerSettings.ReadSettings());
            }
            catch (Exception)
            {
                // A malformed settings file is kept as the backup and the defaults are used.
                LogViewerSettings.BackupSettings();
                settings.ApplySettings(new LogViewerSettings());
            }

            new MainWindow(settings, e.Args).Show();
        }
    }
}
