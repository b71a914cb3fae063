/*
 * Wraps a LogFile with the per-file state the viewer binds to: checked, filtered and usage. Each
 * of these raises PropertyChanged when set. LogManager listens for IsChecked changes on each entry
 * to close or reopen the underlying file. When it reopens the file, it replaces the LogFile
 * property.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Rendario.Infra.LogReader;

namespace Rendario.Infra.LogViewer.Classes
{
    public class VirtualLogFile : INotifyPropertyChanged
    {
        /// <summary>
        /// Cached event args reused by NotifyChanged; assigning LogFile raises no event itself, so
        /// NotifyChanged is the way to announce a new file.
        /// </summary>
        private static readonly PropertyChangedEventArgs LogFilePropertyName = new PropertyChangedEventArgs("LogFile");
        private bool isFiltered;
        private bool isChecked = true;
        private double usage;
        private List<Tuple<DateTime, DateTime>> continousIntervals = new List<Tuple<DateTime, DateTime>>();

        public TimeSpan Granularity { get; set; }
        /// <summary>
        /// Set through LogManager.SplitFiles and passed to the interval query.
        /// </summary>
        public bool SplitFiles { get; set; }

        public VirtualLogFile(LogFile logFile)
        {
            this.LogFile = logFile;
            this.Granularity = default(TimeSpan);
        }

        /// <summary>
        /// True on Windows NT 5.x versions, which include XP.
        /// </summary>
        public static bool IsWinXp
        {
            get
            {
                // https://stackoverflow.com/questions/4751801/reliably-detect-windows-7
                return Environment.OSVersion.Version.Major == 5;
            }
        }

        public List<Tuple<DateTime, DateTime>> ContinousIntervals
        {
            get
            {
                // Recomputed from the file on every read with the current SplitFiles and
                // Granularity, which is zero unless set; the field only keeps the last result.
                continousIntervals = LogFile.GetMessageTimeIntervals(SplitFiles, Granularity);
                return continousIntervals;
            }
        }

        public void GetMessageTimes(bool getAll)
        {
        }

        public bool IsFiltered
        {
            get { return isFiltered; }
            set
            {
                isFiltered = value;
                OnPropertyChanged(new PropertyChangedEventArgs("IsFiltered"));
            }
        }

        public bool IsChecked
        {
            get { return isChecked; }
            set
            {
                // Raises the event even when the value is unchanged, so LogManager still runs
                // ActivateFile or DeactivateFile.
                isChecked = value;
                OnPropertyChanged(new PropertyChangedEventArgs("IsChecked"));
            }
        }

        public double Usage
        {
            get { return usage; }
            set
            {
                usage = value;
                OnPropertyChanged(new PropertyChangedEventArgs("Usage"));
            }
        }

        public LogFile LogFile { get; set; }

        public void NotifyChanged()
        {
            OnPropertyChanged(LogFilePropertyName);
        }

	#region Implementation of INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, e);
            }
        }

        #endregion
    }
}
