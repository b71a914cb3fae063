using System;
using System.Threading;

namespace Rendario.Infra.LogViewer.Classes {
    /// <summary>
    /// Потоковый класс обновления данных в интерфейсе по событиям обновления, появившимся в автоматическом режиме.
    /// </summary>
    public class UpdaterThread {
        private readonly EventWaitHandle forceRefreshEvent;
        private readonly EventWaitHandle suspendRefreshEvent;
        private readonly EventWaitHandle exitEvent;
        private readonly EventWaitHandle startAutoRefreshEvent;
        private readonly EventWaitHandle stopAutoRefreshEvent;
        private readonly Thread runningThread;

        private readonly UiUpdater uiUpdater;

        private uint refreshFrequency;
        private bool forceAutoScroll;
        private bool fileRefreshRequired;

        public bool Suspended { get; set; }

        public UpdaterThread(UiUpdater updater) {
            uiUpdater = updater;
            // refreshFrequency is in seconds; 1 gives a one-second timer in auto mode.
            refreshFrequency = 1;
            forceAutoScroll = false;
            fileRefreshRequired = false;
            exitEvent = new EventWaitHandle(false, EventResetMode.ManualReset);
            forceRefreshEvent = new EventWaitHandle(false, EventResetMode.ManualReset);
            startAutoRefreshEvent = new EventWaitHandle(false, EventResetMode.ManualReset);
            stopAutoRefreshEvent = new EventWaitHandle(false, EventResetMode.ManualReset);
            suspendRefreshEvent = new EventWaitHandle(false, EventResetMode.ManualReset);
            runningThread = new Thread(ThreadTask);
        }

        /// <summary>
        /// Запускает поток обновления интерфейса.
        /// </summary>
        public void RunThread() {
            // A Thread can be started only once, so repeated calls after the first are ignored.
            if (runningThread.ThreadState == ThreadState.Unstarted) {
                runningThread.Start();
            }
        }

        /// <summary>
        /// Установка частоты обновления интерфейса в автоматическом режиме обновления.
        /// </summary>
        /// <param name="refreshFreq">Частота обновления в автоматическом режиме обновления.</param>
        public void SetRefreshFrequency(uint refreshFreq) {
            // Zero is raised to 1, which avoids a zero timeout that would make the loop spin. The
            // new value takes effect on the next wait.
            refreshFrequency = (refreshFreq < 1) ? 1 : refreshFreq;
        }

        public void Stop() {
            forceRefreshEvent.Reset();
            startAutoRefreshEvent.Reset();
            stopAutoRefreshEvent.Reset();
            // exitEvent is set before forceRefreshEvent is released. A worker blocked in the
            // suspend branch wakes, does one more refresh, then sees exitEvent at index 0.
            exitEvent.Set();
            forceRefreshEvent.Set();
        }

        /// <summary>
        /// Установка режима автоматического обновления интерфейса с заданной частотой обновления.
        /// </summary>
        /// <param name="isAutoRefresh">Логическое значение режима автоматического обновления.</param>
        public void SetAutoRefresh(bool isAutoRefresh) {
            if (isAutoRefresh) {
                StartAutoRefresh();
            } else {
                StopAutoRefresh();
            }
        }

        /// <summary>
        /// Остановка режима автоматического обновления интерфейса.
        /// </summary>
        public void StopAutoRefresh() {
            startAutoRefreshEvent.Reset();
            stopAutoRefreshEvent.Set();
        }

        /// <summary>
        /// Запуск режима автоматического обновления интерфейса.
        /// </summary>
        public void StartAutoRefresh() {
            stopAutoRefreshEvent.Reset();
            startAutoRefreshEvent.Set();
        }

        /// <summary>
        /// Возобновляет обновление интерфейса.
        /// </summary>
        public void ResumeRefresh() {
            Suspended = false;
            forceRefreshEvent.Set();
        }

        /// <summary>
        /// Приостанавливает обновление интерфейса в автоматическом режиме.
        /// </summary>
        /// <param name="doForceAutoScroll">Логическое значение включения режима автоматической прокрутки интерфейса.</param>
        public void SuspendRefresh(bool doForceAutoScroll, bool doFileRefreshRequired) {
            forceAutoScroll = doForceAutoScroll;
            fileRefreshRequired = doFileRefreshRequired;
            // Flags are stored before suspendRefreshEvent is set so the worker reads the values of
            // this request.
            uiUpdater.OnBeginRefreshEvent();
            Suspended = true;
            suspendRefreshEvent.Set();
        }

        void ThreadTask() {
            try {
                // WaitAny returns the lowest signalled index, so exit takes priority over suspend,
                // and suspend over the auto-refresh start and stop.
                var waitHandles = new[] { exitEvent, suspendRefreshEvent, startAutoRefreshEvent, stopAutoRefreshEvent };

                bool requestedExit = false;
                var autoRefresh = false;
                while (!requestedExit) {
                    // Without auto refresh the wait is infinite; in auto mode, a timeout of
                    // refreshFrequency seconds triggers a periodic refresh. For example, 5 gives
                    // 5000 ms.
                    var timeout = autoRefresh ? (int)TimeSpan.FromSeconds(refreshFrequency).TotalMilliseconds : Timeout.Infinite;

                    switch (WaitHandle.WaitAny(waitHandles, timeout)) {
                        case 0: // exitEvent
                            requestedExit = true;
                            break;

                        case 1: // suspendRefreshEvent
                            {
                                // The flags are copied and cleared so that a later suspend with
                                // new flags is not merged into this one.
                                var forceScroll = forceAutoScroll;
                                forceAutoScroll = false;

                                var fileRefresh = fileRefreshRequired;
                                fileRefreshRequired = false;

                                suspendRefreshEvent.Reset();
                                // A resume left over from an earlier suspend is dropped. While a
                                // resume is still owed, the worker blocks until ResumeRefresh or
                                // Stop, then does a single full refresh; a resume that has
                                // already come is not waited for again.
                                forceRefreshEvent.Reset();
                                if (Suspended) {
                                    WaitHandle.WaitAny(new[] { forceRefreshEvent, exitEvent });
                                }
                                uiUpdater.RunRefresh(true, forceScroll, fileRefresh);
                            }
                            break;

                        case 2: // startAutoRefreshEvent
                            // All events are manual-reset, so each handled event is reset here or
                            // WaitAny would keep returning it.
                            startAutoRefreshEvent.Reset();
                            autoRefresh = true;
                            uiUpdater.RunRefresh(false, false, true);
                            break;

                        case 3: // stopAutoRefreshEvent
                            stopAutoRefreshEvent.Reset();
                            autoRefresh = false;
                            uiUpdater.RunRefresh(false, false, true);
                            break;

                        case WaitHandle.WaitTimeout: // на таймаут
                            uiUpdater.RunRefresh(false, false, true);
                            break;
                    }
                }
            } catch (ThreadInterruptedException ex) {
                // Errors are only logged, and the thread then ends; no further refreshes run after
                // an exception.
                uiUpdater.Logger.ReportError("LogFileReader.Refresh updater thread thrown ThreadInterruptedException exception in ThreadTask: {0}", ex.Message);
            } catch (Exception ex) {
                uiUpdater.Logger.ReportError("LogFileReader.Refresh updater thread thrown exception in ThreadTask: {0}", ex.Message);
            }
        }
    }
}
