/*
 * Static helpers that build, show and read back the application's modal dialogs. Each call creates
 * a fresh dialog, sets its owner when one is passed, and blocks on ShowDialog. It then turns the
 * outcome into a plain value: a path, an array of paths, a flag, or nothing. Cancelled file
 * dialogs yield string.Empty or an empty array instead of null, so callers can test the length
 * rather than null.
 */
using Rendario.Infra.LogReader;
using Rendario.Infra.LogViewer.Classes;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;

namespace Rendario.Infra.LogViewer.Dialogs
{
    public class DialogFactory
    {
        public static string ShowSaveToTextDialog()
        {
            Microsoft.Win32.SaveFileDialog saveFileDlg = new Microsoft.Win32.SaveFileDialog();

            // Set filter for file extension and default file extension 
            saveFileDlg.DefaultExt = ".txt";
            saveFileDlg.Filter = "Log Files (.txt)|*.txt";

            // Display SaveFileDialog by calling ShowDialog method 
            bool? result = saveFileDlg.ShowDialog();
            
            // ShowDialog returns a nullable bool, and only an explicit true counts as
            // confirmation; closing or cancelling returns string.Empty.
            if (result == true && result != null)
            {
                return saveFileDlg.FileName;
            }

            return string.Empty;
        }

        public static string[] ShowOpenOnlineDialog(
            Window owner, 
            List<string> opened)
        {
            // The list of already opened names goes to the dialog's constructor.
            OpenOnlineDialog dialog = new OpenOnlineDialog(opened);
            dialog.Owner = owner;
            dialog.ShowDialog();

            if (dialog.DialogResult == true && dialog.DialogResult != null)
            {
                // The array is taken from SelectedFiles after the dialog has closed.
                return dialog.SelectedFiles.ToArray();
            }
            
            // An empty array on cancel; MainWindowViewModel.OpenFiles returns without action for a
            // zero-length array.
            return new string[0];
        }

        public static string[] ShowOpenOfflineDialog(string lastUsedDir)
        {
            Microsoft.Win32.OpenFileDialog openFileDlg = new Microsoft.Win32.OpenFileDialog();

            // Set filter for file extension and default file extension 
            openFileDlg.DefaultExt = ".log";
            openFileDlg.Filter = "Log Files (.log)|*.log";
            // With Multiselect on, FileNames holds every chosen path, and it is returned as is.
            openFileDlg.Multiselect = true;

            // Only a non-blank folder that exists on disk is used as the starting folder; anything
            // else falls back to an empty InitialDirectory.
            if (!string.IsNullOrWhiteSpace(lastUsedDir) && Directory.Exists(lastUsedDir))
            {
                openFileDlg.InitialDirectory = lastUsedDir;
            }
            else
            {
                openFileDlg.InitialDirectory = string.Empty;
            }


            // Display OpenFileDialog by calling ShowDialog method 
            bool? result = openFileDlg.ShowDialog();

            if (result == true && result != null)
            {
                return openFileDlg.FileNames;
            }
            
            return new string[0];
        }

        public static bool ShowPropertiesDialog(Window owner, LogManager manager, LogMessage msg)
        {
            PropertiesDialog dialog = new PropertiesDialog(msg, manager);
            dialog.Owner = owner;
            dialog.ShowDialog();

            // The result is the dialog's ApplyFilter property, not its DialogResult.
            return dialog.ApplyFilter;
        }

        public static bool ShowFilterSettingDialog(Window owner, List<VirtualLogFile> logFiles, FilterSpec filterSpec)
        {
            FilterSettingDialog dialog = new FilterSettingDialog(logFiles, filterSpec);
            dialog.Owner = owner;
            dialog.ShowDialog();
            
            // True only when the dialog closed with DialogResult set to true; any other outcome
            // returns false.
            if (dialog.DialogResult == true && dialog.DialogResult != null)
            {
                return true;
            }

            return false;
        }

        public static void ShowEditHighLightFiltersDialog(Window owner, IEnumerable<LogFile> logFiles, HighLightFilterCollection highLightFilters)
        {
            // The log files are wrapped in a data provider for the dialog. The method returns
            // nothing, and the dialog receives the highLightFilters collection directly.
            LogReaderDataProvider logReaderDataProvider = new LogReaderDataProvider(logFiles);
            HighLightFiltersDialog dialog = new HighLightFiltersDialog(highLightFilters, logReaderDataProvider);
            dialog.Owner = owner;
            dialog.ShowDialog();
        }

        public static void ShowAboutDialog(Window owner)
        {
            AboutDialog dialog = new AboutDialog();
            dialog.Owner = owner;
            dialog.ShowDialog();
        }
    }
}
