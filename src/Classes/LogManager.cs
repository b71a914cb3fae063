/*
 * Keeps the viewer's set of open log files and routes refresh, search and filter calls to one
 * memory-mapped LogFileReader. Each opened file is wrapped in a VirtualLogFile held in an
 * observable list. The calls that change files or filters run inside a RefreshHelper scope, which
 * suspends the updater thread and resumes it on dispose. RunUpdaterThread must therefore come
 * first; otherwise most methods throw InvalidOperationException. Unchecking a listed file closes
 * it and saves its filter in the deactivated map by file name. Checking it again reopens the file
 * and restores that filter.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using Rendario.Infra.LogReader;
using Rendario.Infra.LogViewer.Interfaces;
using System.Windows;

namespace Rendario.Infra.LogViewer.Classes
{
    public class LogManager : IRefreshProvider, IFindProvider, ILogReaderDataProvider
    {
        #region Data Members

        /// <summary>
        /// Created only by RunUpdaterThread, and StopUpdaterThread leaves it set, so the updater
        /// can be started only once per manager.
        /// </summary>
        private UpdaterThread updaterThread;
        /// <summary>
        /// Read when each RefreshHelper is built: while true, the helper suspends the updater but
        /// never resumes it, so refreshing stays paused after file and filter changes.
        /// </summary>
        public bool Suspended { get; set; }
        private bool splitFiles;
        /// <summary>
        /// Filters of files that were unchecked and closed, keyed by file name, so they can be
        /// reattached when the same path is opened or checked again; an entry exists only while its
        /// file is deactivated.
        /// </summary>
        private readonly Dictionary<string, LogFilter> deactivated =
            new Dictionary<string, LogFilter>();

        public LogFileReader LogFileReader { get; private set; }
        public FilterSpec FilterSpec { get; private set; }
        public VirtualMessageList MessageList { get; private set; }
        public ObservableCollection<VirtualLogFile> LogFileList { get; private set; }

        #endregion

        #region Construction

        public LogManager()
        {
            LogFileReader = new LogFileReader();
            LogFileReader.SetIsMemoryMapped(true);
            FilterSpec = new FilterSpec();
            // The virtual message list is built over the same reader instance that all file and
            // filter calls below use.
            MessageList = new VirtualMessageList(LogFileReader);
            LogFileList = new ObservableCollection<VirtualLogFile>();
            updaterThread = null;
            splitFiles = false;
        }

        #endregion

        #region Public Methods

        public LogFileReader.RefreshResult Refresh(int currentIndex, int topIndex)
        {
            return LogFileReader.Refresh(currentIndex, topIndex);
        }

        public int Find(int index, SearchDirection direction, FilterExpression filter)
        {
            return LogFileReader.Find(index, direction, filter);
        }

        public int NumOfMessages => LogFileReader.NumOfMessages;

        public bool SplitFiles
        {
            get { return splitFiles; }
            set
            {
                // Pushes the value to every listed file so their interval computations agree;
                // files added later get it when OpenFiles creates them.
                splitFiles = value;
                foreach (var logFile in LogFileList)
                {
                    logFile.SplitFiles = splitFiles;
                }
            }
        }

        /// <summary>
        /// Write-only; throws InvalidOperationException before RunUpdaterThread has run.
        /// </summary>
        public uint RefreshFrequency
        {
            set
            {
                EnsureUpdaterThreadCreated();
                updaterThread.SetRefreshFrequency(value);
            }
        }

        /// <summary>
        /// Uses the message data already held by the virtual message when present and otherwise
        /// reads it from the reader by index; returns null for a null argument, a missing message
        /// or one whose IsNull is set.
        /// </summary>
        public LogMessage GetLogMesageFromVirtualMessage(VirtualMessage vmsg)
        {
            if (vmsg == null) return null;
            var logMessage = vmsg.Data != null ? vmsg.Data : LogFileReader.GetMessage(vmsg.Index);
            if (logMessage == null || logMessage.IsNull) return null;
            return logMessage;
        }

        #region Updater Thread

        /// <summary>
        /// Must run once before the file, filter and refresh methods; a second call throws, even
        /// after StopUpdaterThread, because the field is never cleared.
        /// </summary>
        public void RunUpdaterThread(UiUpdater uiUpdater)
        {
            if (updaterThread == null)
            {
                updaterThread = new UpdaterThread(uiUpdater);
                updaterThread.RunThread();
            }
            else
            {
                throw new InvalidOperationException("Updater thread was already created");
            }
        }

        public void StopUpdaterThread()
        {
            // Does nothing when the thread was never created.
            if (updaterThread != null)
            {
                updaterThread.Stop();
            }
        }

        #endregion

        #region Files, filter and sorting

        /// <summary>
        /// Delegates to ActiveLogFiles; no state of this manager is read.
        /// </summary>
        public List<string> GetOnlineFiles()
        {
            return ActiveLogFiles.GetActiveFiles();
        }

        /// <summary>
        /// open files from list of paths (in command line args)
        /// </summary>
        /// <param name="filePaths"></param>
        public void OpenFiles(string[] filePaths)
        {
            EnsureUpdaterThreadCreated();
            // Auto-scroll is forced only when the list was empty before this call, that is, for
            // the first batch of files.
            using (new RefreshHelper(updaterThread, LogFileList.Count == 0, Suspended, true))
            {
                foreach (string filePath in filePaths)
                {
                    try
                    {
                        // If the usage lookup fails with an IOException the file still opens, with
                        // usage 0.
                        var usage = 0.0;
                        try
                        {
                            usage = Helpers.GetLogFileUsage(filePath);
                        }
                        catch (System.IO.IOException)
                        {
                        }
                        var file = LogFileReader.Open(filePath);
                        if (file != null)
                        {
                            // A path closed by DeactivateFile is still in LogFileList, so the
                            // existing entry receives the newly opened file and its saved filter
                            // instead of a second entry being added.
                            if (deactivated.ContainsKey(filePath))
                            {
                                var vLogFile = LogFileList.FirstOrDefault(x => x.LogFile.FileName == filePath);
                                if(vLogFile == null) continue;
                                vLogFile.LogFile = file;
                                vLogFile.LogFile.SetFilter(deactivated[vLogFile.LogFile.FileName]);
                                deactivated.Remove(vLogFile.LogFile.FileName);
                                vLogFile.Usage = usage;
                                // Setting IsChecked raises PropertyChanged, which runs
                                // ActivateFile through lf_PropertyChanged.
                                vLogFile.IsChecked = true;
                            }
                            else
                            {
                                // Compared by object reference, so this only skips the path when
                                // the reader hands back a LogFile object already held by a listed
                                // entry.
                                if (LogFileList.Any(item => item.LogFile == file))
                                {
                                    // ignore if already included
                                    continue;
                                }
                                var vLogFile = new VirtualLogFile(file) { Usage = usage, SplitFiles = splitFiles };
                                // The handler turns later IsChecked changes of this entry into
                                // ActivateFile or DeactivateFile calls.
                                vLogFile.PropertyChanged += lf_PropertyChanged;
                                LogFileList.Add(vLogFile);
                            }
                        }
                        else
                        {
                            // A null result from Open is reported for this path only; the loop
                            // continues with the remaining paths.
                            System.Windows.MessageBox.Show(string.Format("Failed to open log file '{0}'.", filePath),
                                "LogViewer Error", System.Windows.MessageBoxButton.OK, MessageBoxImage.Hand);
                        }
                    }
                    catch (Exception e)
                    {
                        // Any other failure is also reported per path, so one bad path doesn't
                        // stop the others.
                        System.Windows.MessageBox.Show(string.Format("Failed to open log file '{0}'. {1}", filePath, e), 
                            "LogViewer Error", System.Windows.MessageBoxButton.OK, MessageBoxImage.Hand);
                    }
                }
            }
        }

        /// <summary>
        /// close file(s) selected by GUI, list of files (from context menu)
        /// </summary>
        /// <param name="closeFiles"></param>
        public void CloseFiles(IList closeFiles)
        {
            EnsureUpdaterThreadCreated();
            // No forced auto-scroll when closing.
            using (new RefreshHelper(updaterThread, false, Suspended, true))
            {
                // Walks from the end so indexes stay valid if removing an entry from LogFileList
                // also removes it from closeFiles.
                for (var i = closeFiles.Count - 1; i >= 0; i--)
                {
                    // Entries that are not VirtualLogFile objects are skipped.
                    var vLogFile = closeFiles[i] as VirtualLogFile;
                    if (vLogFile != null)
                    {
                        // Dropping the saved filter keeps a later OpenFiles of the same path from
                        // treating it as deactivated.
                        if (deactivated.ContainsKey(vLogFile.LogFile.FileName))
                        {
                            deactivated.Remove(vLogFile.LogFile.FileName);
                        }
                        
                        try
                        {
                            // After removal the handler is detached, so IsChecked changes on the
                            // dropped object no longer reach ActivateFile or DeactivateFile; the
                            // file's filter is cleared before the reader closes it.
                            LogFileList.Remove(vLogFile);
                            vLogFile.PropertyChanged -= lf_PropertyChanged;
                            var logFile = vLogFile.LogFile;
                            FilterSpec.Clear(logFile);
                            LogFileReader.Close(logFile);
                        }
                        catch (Exception e)
                        {
                            System.Windows.MessageBox.Show(string.Format("Failed to close log file '{0}'. {1}", vLogFile.LogFile.FileName, e), "LogViewer Error", System.Windows.MessageBoxButton.OK, MessageBoxImage.Hand);
                        }
                    }
                }

            }
        }

        public void ActivateFile(VirtualLogFile vLogFile)
        {
            EnsureUpdaterThreadCreated();
            // Auto-scroll is forced only when no files are listed.
            using (new RefreshHelper(updaterThread, LogFileList.Count == 0, Suspended, true))
            {
                try
                {
                    // Replaces the file object, because the old one was closed by DeactivateFile.
                    // The saved filter is looked up by file name, so it carries over to the new
                    // object. A file that can no longer be opened keeps the old object.
                    vLogFile.LogFile = LogFileReader.Open(vLogFile.LogFile.FileName) ?? throw new System.IO.FileNotFoundException("The file cannot be opened.", vLogFile.LogFile.FileName);
                    // is current open file deactivated? restore old filter
                    if (deactivated.ContainsKey(vLogFile.LogFile.FileName))
                    {
                        // The saved filter is stored in FilterSpec under the new file object and
                        // pushed to the reader by ApplyFilterSpec, whose own RefreshHelper nests
                        // inside this one.
                        FilterSpec[vLogFile.LogFile] = deactivated[vLogFile.LogFile.FileName];
                        ApplyFilterSpec();
                        deactivated.Remove(vLogFile.LogFile.FileName);
                    }

                }
                catch (Exception e)
                {
                    System.Windows.MessageBox.Show(string.Format("Failed to open log file '{0}'. {1}", vLogFile.LogFile.FileName, e), "LogViewer Error", System.Windows.MessageBoxButton.OK, MessageBoxImage.Hand);
                }
            }
        }

        public void DeactivateFile(VirtualLogFile vLogFile)
        {
            EnsureUpdaterThreadCreated();
            using (var refreshHelper = new RefreshHelper(updaterThread, false, Suspended, true))
            {
                try
                {
                    // A file already deactivated is left as is; returning here still disposes the
                    // RefreshHelper.
                    if (deactivated.ContainsKey(vLogFile.LogFile.FileName))
                    {
                        return;
                    }
                    // The filter is read by the file object and stored by file name, since
                    // ActivateFile and OpenFiles later attach it to a different object for the
                    // same path.
                    LogFileReader.Close(vLogFile.LogFile);
                    deactivated.Add(vLogFile.LogFile.FileName, FilterSpec[vLogFile.LogFile]);
                }
                catch (Exception e)
                {
                    System.Windows.MessageBox.Show(string.Format("Failed to close log file '{0}'. {1}", vLogFile.LogFile.FileName, e), "LogViewer Error", System.Windows.MessageBoxButton.OK, MessageBoxImage.Hand);
                }
            }
        }

        public void SetAutoRefresh(bool isAutoRefresh)
        {
            EnsureUpdaterThreadCreated();
            updaterThread.SetAutoRefresh(isAutoRefresh);
        }

        /// <summary>
        /// Sends the whole FilterSpec to the reader while the updater is suspended, so callers
        /// change FilterSpec first, as ActivateFile does.
        /// </summary>
        public void ApplyFilterSpec()
        {
            EnsureUpdaterThreadCreated();
            using (var refreshHelper = new RefreshHelper(updaterThread, false, Suspended, true))
            {
                LogFileReader.SetFilter(FilterSpec);
            }

        }

        #endregion

        public void SuspendRefresh(bool refreshFiles)
        {
            EnsureUpdaterThreadCreated();
            // Passes false for forceAutoScroll; unlike a RefreshHelper scope, refreshing stays
            // suspended until ResumeRefresh is called.
            updaterThread.SuspendRefresh(false, refreshFiles);
        }

        public void ResumeRefresh()
        {
            EnsureUpdaterThreadCreated();
            updaterThread.ResumeRefresh();
        }

        public void GetMessageTimes(bool getAll)
        {
            // Forwards to each listed file, checked or not.
            foreach (VirtualLogFile vLogFile in LogFileList)
            {
                vLogFile.GetMessageTimes(getAll);
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Guard used by the methods that need the updater; it throws rather than creating the
        /// thread, so the caller must have called RunUpdaterThread.
        /// </summary>
        private void EnsureUpdaterThreadCreated()
        {
            if (updaterThread == null)
            {
                throw new InvalidOperationException("Updater thread was not created.");
            }
        }

        public static object DtLock = new object();

        /// <summary>
        /// Scope guard for file and filter changes: construction suspends the updater with the
        /// given auto-scroll and file-refresh flags, and Dispose resumes it unless the manager's
        /// Suspended flag was set when the scope began.
        /// </summary>
        private class RefreshHelper : IDisposable
        {
            private readonly bool suspended;

            private readonly UpdaterThread updaterThread;

            public RefreshHelper(UpdaterThread thread, bool forceAutoScroll, bool suspended, bool fileRefreshRequired)
            {
                this.suspended = suspended;
                this.updaterThread = thread;
                updaterThread.SuspendRefresh(forceAutoScroll, fileRefreshRequired);
            }

            #region IDisposable Members

            public void Dispose()
            {
                Dispose(true);
                GC.SuppressFinalize(this);
            }

            #endregion

            private void Dispose(bool dispose)
            {
                if (!dispose) return;
                if (!suspended)
                {
                    updaterThread.ResumeRefresh();
                }
            }
        }

        #endregion

        /// <summary>
        /// Only IsChecked changes matter: checked reopens the file and restores its filter,
        /// unchecked closes it and saves its filter.
        /// </summary>
        private void lf_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsChecked")
            {
                if ((sender as VirtualLogFile).IsChecked)
                {
                    ActivateFile(sender as VirtualLogFile);
                }
                else
                {
                    DeactivateFile(sender as VirtualLogFile);
                }
            }
        }

        public LogReaderDataProvider GetProvider()
        {
            // Built from the current LogFile object of every listed entry, including unchecked
            // ones.
            return new LogReaderDataProvider(LogFileList.Select(x => x.LogFile)); 
        }
    }
}
