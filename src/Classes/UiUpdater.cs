/*
 * Turns a refresh request into one RefreshEventArgs and sends it to the UI listeners. RunRefresh
 * reads the current position from the index provider. It then either asks the refresh provider to
 * reload the files or builds a no-movement result from the current indices. Finally it raises the
 * manager, list and timeline events in that order. RunRefresh raises EndRefreshEvent only on an
 * early exit or a failure, and only when setDefaultCursor is set. Exceptions are logged through
 * Logger, not thrown.
 */
using System;
using System.Windows;
using System.Windows.Threading;

using Rendario.Infra.LogReader;
using Rendario.Infra.LogViewer.Interfaces;

namespace Rendario.Infra.LogViewer.Classes
{
    public class UiUpdater
    {
        /// <summary>
        /// Does the actual reload and supplies the message count, so both branches of RunRefresh
        /// depend on it.
        /// </summary>
        private readonly IRefreshProvider refreshProvider;
        /// <summary>
        /// Queried once at the start of each RunRefresh for the current, top and visible indices
        /// and for whether any file is open.
        /// </summary>
        private readonly ICurrentIndexProvider currentIndexProvider;

        public IUiLogger Logger { get; private set; }

        public event RefreshEventDelegate RefreshListEvent;
        public event RefreshEventDelegate RefreshTimelineEvent;
        public event RefreshEventDelegate RefreshManagerEvent;

        /// <summary>
        /// Shared signature of the three refresh events: one RefreshEventArgs and no sender
        /// argument.
        /// </summary>
        public delegate void RefreshEventDelegate(RefreshEventArgs args);

        public event EventHandler BeginRefreshEvent;
        public event EventHandler EndRefreshEvent;

        public void OnRefreshListEvent(RefreshEventArgs args)
        {
            // Invoking a delegate with no subscribers throws NullReferenceException, hence the
            // check; every On method below follows the same pattern.
            if (RefreshListEvent != null)
            {
                RefreshListEvent(args);
            }
        }
        public void OnRefreshTimelineEvent(RefreshEventArgs args)
        {
            if (RefreshTimelineEvent != null)
            {
                RefreshTimelineEvent(args);
            }
        }
        public void OnRefreshManagerEvent(RefreshEventArgs args)
        {
            if (RefreshManagerEvent != null)
            {
                RefreshManagerEvent(args);
            }
        }
        public void OnBeginRefreshEvent()
        {
            if (BeginRefreshEvent != null)
            {
                // Raised with a null sender and null args, so handlers cannot rely on either.
                BeginRefreshEvent(null, null);
            }
        }
        public void OnEndRefreshEvent()
        {
            if (EndRefreshEvent != null)
            {
                EndRefreshEvent(null, null);
            }
        }

        public UiUpdater(ICurrentIndexProvider currentIndexProvider, IRefreshProvider refreshProvider, IUiLogger logger)
        {
            this.currentIndexProvider = currentIndexProvider;
            this.refreshProvider = refreshProvider;
            this.Logger = logger;
        }

        /// <summary>
        /// doForceAutoScroll is only copied into the event args. setDefaultCursor decides whether
        /// EndRefreshEvent fires on the early-exit and error paths. fileRefreshRequired chooses
        /// between reloading files and re-broadcasting the current position.
        /// </summary>
        public void RunRefresh(bool setDefaultCursor, bool doForceAutoScroll, bool fileRefreshRequired) 
        {
            try
            {
                CurrentIndexEventArgs indexArgs;
                RefreshEventArgs args;

                indexArgs = currentIndexProvider.GetCurrentIndex();

                if (fileRefreshRequired)
                {
                    // With no open files the three listeners are not called at all; only the end
                    // event may fire, to close the refresh cycle.
                    if (indexArgs == null || !indexArgs.HasOpenFiles)
                    {
                        if (setDefaultCursor)
                        {
                            OnEndRefreshEvent();
                        }

                        return;
                    }
                    
                    LogFileReader.RefreshResult result = refreshProvider.Refresh(indexArgs.CurrentIndex, indexArgs.TopIndex);
                    args = new RefreshEventArgs(result, indexArgs.NumOfVisible, setDefaultCursor, doForceAutoScroll);
                }
                else
                {
                    // Builds a result whose old and new positions are equal, with the two trailing
                    // flags fixed at false and true; e.g. current 120 and top 100 give
                    // RefreshResult(120, 120, 100, 100, count, false, true).
                    LogFileReader.RefreshResult result = new LogFileReader.RefreshResult(
                        indexArgs.CurrentIndex,
                        indexArgs.CurrentIndex,
                        indexArgs.TopIndex,
                        indexArgs.TopIndex,
                        refreshProvider.NumOfMessages,
                        false,
                        true);
                    args = new RefreshEventArgs(result, indexArgs.NumOfVisible, setDefaultCursor, doForceAutoScroll);
                }

                // Manager listeners run first, then the list, then the timeline, and all three
                // receive the same args instance.
                OnRefreshManagerEvent(args);
                OnRefreshListEvent(args);
                OnRefreshTimelineEvent(args);
            }
            catch (Exception ex)
            {
                // A throw anywhere above, including inside a listener, lands here; the end event
                // fires as on the early exit, and only the message text is logged.
                if (setDefaultCursor)
                {
                    OnEndRefreshEvent();
                }

                Logger.ReportError("LogFileReader.Refresh updater thread thrown exception in RunRefresh: {0}", ex.Message);
            }
        }
    }
}
