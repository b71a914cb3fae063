/*
 * Connects the main window to a LogManager. It opens, closes and filters log files, applies
 * settings, and forwards setting changes to the manager and the timeline. The constructor only
 * stores collaborators and creates the LogManager. UiUpdater and SearchImpl stay null until OnLoad
 * runs; OnLoad also starts the manager's updater thread, subscribes to settings changes, and opens
 * files from the command-line args. Filtering methods edit the manager's FilterSpec for each file
 * and then call ApplyFilterSpec.
 */
using Rendario.Infra.LogReader;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Controls;
using Rendario.Infra.LogViewer.Classes;
using Rendario.Infra.LogViewer.Interfaces;



namespace Rendario.Infra.LogViewer
{
    /// <summary>
    /// This class implements interaction between UI and log reader.
    /// </summary>
    public class MainWindowViewModel 
    {
        /// <summary>
        /// Raw command-line arguments, kept until OnLoad parses them for files and a starting
        /// filter.
        /// </summary>
        readonly string[] args;

        public IUiLoggerWithUserInput Logger { get; private set; }
        public IFocusProvider FocusProvider { get; private set; }
        public ITimelineInteraction TimelineInteraction { get; private set; }

        public LogViewerSettings LogViewerSettings { get; private set; }
        public CommandLineManager LogFilterOnStart { get; private set; } // Filter specified as part of command line arguments
        public LogManager LogManager { get;private set; }
        public SearchImpl SearchImpl { get; private set; }

        public UiUpdater UiUpdater { get; private set; }
              
        public MainWindowViewModel(
            IUiLoggerWithUserInput logger,
            IFocusProvider focusProvider,
            ITimelineInteraction timelineInteraction,
            string[] inputargs,
            LogViewerSettings inSettings)
        {
            this.Logger = logger;
            this.FocusProvider = focusProvider;
            this.TimelineInteraction = timelineInteraction;
            this.LogViewerSettings = inSettings;

            this.args = inputargs;
                        
            this.LogManager = new LogManager();
        }

        public void OnLoad(ICurrentIndexProvider indexprovider, IScrollProvider scrollProvider, ICollectionView collectionView, Func<int, ListViewItem> visualizeListViewItemDlg)
        {      
            // The LogManager serves as the refresh provider, and the same updater is handed to the
            // manager's updater thread on the next line.
            this.UiUpdater = new UiUpdater(indexprovider, this.LogManager, this.Logger);
            this.LogManager.RunUpdaterThread(this.UiUpdater);

            // Initial values copied from settings; later changes reach the manager through
            // LogViewerSettingsPropertyChanged, which is subscribed below.
            this.LogManager.RefreshFrequency = this.LogViewerSettings.RefreshFrequency;
            this.LogManager.SetAutoRefresh(this.LogViewerSettings.AutoRefresh);
            this.LogManager.SplitFiles = this.LogViewerSettings.SplitFiles;

            // LogManager fills two separate parameters of SearchImpl.
            this.SearchImpl = new SearchImpl(this.Logger, this.LogManager, this.LogManager, collectionView, scrollProvider, visualizeListViewItemDlg);

            this.LogViewerSettings.PropertyChanged += LogViewerSettingsPropertyChanged;

            // Open files using details from command line
            List<string> filesToOpen = CommandLineManager.ProcessFilesToOpen(this.args);
            this.LogFilterOnStart = CommandLineManager.InitStartingFilter(this.args);

            // The folder of the first command-line file is stored as LastUsedDir.
            if (filesToOpen.Count > 0)
            {
                this.UpdateLastUsedDir(filesToOpen[0]);
            }

            // Generate a simple line filter for each file
            this.OpenFiles(filesToOpen.ToArray());

            SimpleLogFilter filter;
            // Each listed file gets a filter built from its own originator values and
            // process/thread IDs, stored in FilterSpec under its LogFile.
            foreach (VirtualLogFile virtualLogFile in this.LogManager.LogFileList)
            {
                filter = this.LogFilterOnStart.CreateFilter(virtualLogFile.LogFile.GetOriginatorsUniqueValues(), virtualLogFile.LogFile.GetProcessThreadIDs());
                LogManager.FilterSpec[virtualLogFile.LogFile] = filter;
            }

            // ApplyFilterSpec runs once after every file has its entry, and only then are the
            // files marked filtered.
            LogManager.ApplyFilterSpec();

            // Mark the files as filtered
            foreach (VirtualLogFile virtualLogFile in this.LogManager.LogFileList)
            {
                virtualLogFile.IsFiltered = true;
            }
        }

        public void CheckAllFiles(bool state, IEnumerable<VirtualLogFile> logFiles)
        {
            // Suspended is set and SuspendRefresh(true) is called before any IsChecked change;
            // both are undone only after the last file.
            this.LogManager.Suspended = true;

            this.LogManager.SuspendRefresh(true);
            foreach (VirtualLogFile virtualLogFile in logFiles)
            {
                virtualLogFile.IsChecked = state;
            }


            this.LogManager.Suspended = false;

            this.LogManager.ResumeRefresh();
        }


        public void StopUpdaterThread()
        {
            this.LogManager.StopUpdaterThread();            
        }

        public void SuspendRefresh(bool refreshFiles)
        {
            // Same order as CheckAllFiles: the flag is set first, then the refresh is suspended;
            // ResumeRefresh clears the flag before resuming.
            this.LogManager.Suspended = true;

            this.LogManager.SuspendRefresh(refreshFiles);
        }

        public void ResumeRefresh()
        {
            this.LogManager.Suspended = false;

            this.LogManager.ResumeRefresh();
        }

        public void UpdateRefreshFrequency(UInt32 refreshFrequency)
        {
            // Only the setting is written; the manager picks up the value in the RefreshFrequency
            // case of the property-changed handler when the settings report the change.
            this.LogViewerSettings.RefreshFrequency = refreshFrequency;
        }

        public List<string> GetOppenedFileNames()
        {
            return this.LogManager.LogFileList.Select(x => x.LogFile.FileName).ToList();
        }

        public List<LogFile> GetOppenedFiles()
        {
            return this.LogManager.LogFileList.Select(x => x.LogFile).ToList();
        }

        public void OpenFiles(string[] filePaths)
        {
            // This can happen if the user hits cancel on the open file dialog
            if (filePaths == null || filePaths.Length == 0)
                return;

            this.LogManager.OpenFiles(filePaths);
        }

        public void AcceptDrop(string[] dropFileNames)
        {
            // Keeps dropped paths whose extension is .log in any letter case and which exist as
            // files, then adds every .log file found recursively under dropped folders; e.g.
            // dropping a.LOG plus a folder with x.log and sub/y.log opens three files.
            List<string> files = new List<string>(dropFileNames.Where(fname => StringComparer.OrdinalIgnoreCase.Equals(Path.GetExtension(fname), ".log") && File.Exists(fname)));            
            files.AddRange(dropFileNames.Where(Directory.Exists).SelectMany(dir => Directory.EnumerateFiles(dir, "*.log", SearchOption.AllDirectories))); // Add files from directories

            this.OpenFiles(files.ToArray());

        }

        public void CloseFiles(IList list)
        {
            // See that there are files to close
            if (list != null && list.Count > 0)
            {
                this.LogManager.CloseFiles(list);
            }
        }

        public bool HasOpenedFiles()
        {
            // True when at least one file is in the manager's list.
            return this.LogManager.LogFileList.Count == 0 ? false : true;
        }

        public void UpdateLastUsedDir(string filename)
        {
            // Blank names are ignored, and any exception from path resolution is swallowed, so a
            // bad name leaves LastUsedDir unchanged; a relative name resolves against the current
            // directory.
            try
            {
                if (string.IsNullOrWhiteSpace(filename))
                {
                    return;
                }

                string fullPathname = Path.GetFullPath(filename);                
                this.LogViewerSettings.LastUsedDir = Path.GetDirectoryName(fullPathname);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Drops every file's earlier filter and replaces it with a time window only, shared by
        /// application and infrastructure messages, and marks each file not filtered. The spec is
        /// set on LogFileReader before ApplyFilterSpec runs.
        /// </summary>
        public void DeleteFilters(DateTime begin, DateTime end)
        {                        
            foreach (VirtualLogFile virtualLogFile in this.LogManager.LogFileList)
            {
                // The chained assignment stores the new filter in FilterSpec and keeps a reference
                // so it can be filled in place.
                LogFilter filter = this.LogManager.FilterSpec[virtualLogFile.LogFile] = new LogFilter();
                DateTimeFilter timeFilter = new DateTimeFilter(begin, end, FilterType.Content);

                filter.ApplicationMsgFilter = timeFilter;
                filter.InfrastructureMsgFilter = timeFilter;

                virtualLogFile.IsFiltered = false;
            }

            this.LogManager.LogFileReader.SetFilter(this.LogManager.FilterSpec);
            
            this.LogManager.ApplyFilterSpec();
        }


        /// <summary>
        /// Puts a time window into each file's filter while keeping the rest of it.
        /// </summary>
        public void SetTimefilter(DateTime begintime, DateTime endtime)
        {
            foreach (VirtualLogFile virtualLogFile in this.LogManager.LogFileList)
            {
                LogFilter filter = this.LogManager.FilterSpec[virtualLogFile.LogFile];
                DateTimeFilter dtFilter = new DateTimeFilter(begintime, endtime, FilterType.Content);

                // There are three cases. An empty or time-only filter is replaced after the if
                // chain. A binary expression whose left side is already a time filter gets that
                // side swapped. Anything else is wrapped as dtFilter And the old filter. E.g. X
                // becomes (t1 And X), and a second call gives (t2 And X).
                if (filter.IsEmptyFilter || filter.ApplicationMsgFilter is DateTimeFilter)
                {
                    // Empty filter spec OR log file has a DateTime filter - replace with our DateTime filter (below)
                }
                else if (filter.ApplicationMsgFilter is BinaryExpression && ((BinaryExpression)filter.ApplicationMsgFilter).Left is DateTimeFilter)
                {
                    ((BinaryExpression)filter.ApplicationMsgFilter).Left = dtFilter;
                    ((BinaryExpression)filter.InfrastructureMsgFilter).Left = dtFilter;

                    continue;
                }
                else
                {   // Nested DateTime filter
                    filter.ApplicationMsgFilter = new BinaryExpression(dtFilter, BinaryOperator.And, filter.ApplicationMsgFilter, FilterType.Content);
                    filter.InfrastructureMsgFilter = new BinaryExpression(dtFilter, BinaryOperator.And, filter.InfrastructureMsgFilter, FilterType.Content);

                    continue;
                }

                // Reached only from the first case; both message kinds share one DateTimeFilter
                // instance.
                filter.ApplicationMsgFilter = dtFilter;
                filter.InfrastructureMsgFilter = dtFilter;
            }

            this.LogManager.ApplyFilterSpec();
        }


        public void SetFiltered(List<VirtualLogFile> logFiles)
        {
            // The spec is applied first; only the passed files are then marked filtered, not every
            // open file.
            this.LogManager.ApplyFilterSpec();

            foreach (VirtualLogFile virtualLogFile in logFiles)
            {
                virtualLogFile.IsFiltered = true;
            }
        }

        public void UpdateHighLightFilter(string base64)
        {
            // The string is stored as given; no decoding happens here.
            this.LogViewerSettings.HighLightFilters = base64;
        }

        void LogViewerSettingsPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Matches on property-name strings, so only these four names have any effect and all
            // other properties are ignored.
            switch (e.PropertyName)
            {
                case "AutoRefresh":
                    this.FocusProvider.FocusOnMessagesView();
                    this.LogManager.SetAutoRefresh(this.LogViewerSettings.AutoRefresh);
                    // Both the AutoRefresh and AutoScroll cases pass the current values of both
                    // settings to Autoscroll.
                    this.TimelineInteraction.Autoscroll(this.LogViewerSettings.IsAutoScrollEnabled, this.LogViewerSettings.AutoRefresh);
                    break;
                case "AutoScroll":
                    this.TimelineInteraction.Autoscroll(this.LogViewerSettings.IsAutoScrollEnabled, this.LogViewerSettings.AutoRefresh);
                    break;
                case "RefreshFrequency":
                    this.LogManager.RefreshFrequency = this.LogViewerSettings.RefreshFrequency;
                    break;
                case "SplitFiles":
                    this.LogManager.SplitFiles = this.LogViewerSettings.SplitFiles;
                    // Message times are re-read with true after the split setting changes, and
                    // only then is the timeline notified.
                    this.LogManager.GetMessageTimes(true);
                    this.TimelineInteraction.SplitFilesChanged();
                    break;
            }
        }
    }
}
