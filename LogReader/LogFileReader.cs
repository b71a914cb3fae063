using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Rendario.Infra.LogReader
{
    /// <summary>
    /// Reads the open log files and shows their messages as one view, merged in time order: the
    /// messages that pass their own file's filter. Open, Close and SetFilter take effect at the
    /// next Refresh, which runs on the updater thread while the UI thread reads the view, so every
    /// member takes the reader's lock.
    /// </summary>
    public class LogFileReader
    {
        public class RefreshResult
        {
            public RefreshResult(int oldCurrentIndex, int newCurrentIndex, int oldTopIndex, int newTopIndex, int numOfMessages, bool newItemsAdded, bool hasChanges)
            {
                OldCurrentIndex = oldCurrentIndex;
                NewCurrentIndex = newCurrentIndex;
                OldTopIndex = oldTopIndex;
                NewTopIndex = newTopIndex;
                NumOfMessages = numOfMessages;
                NewItemsAdded = newItemsAdded;
                HasChanges = hasChanges;
            }

            public int OldCurrentIndex { get; private set; }
            public int NewCurrentIndex { get; private set; }
            public int OldTopIndex { get; private set; }
            public int NewTopIndex { get; private set; }
            public int NumOfMessages { get; private set; }
            public bool NewItemsAdded { get; private set; }
            public bool HasChanges { get; private set; }
        }

        /// <summary>
        /// Orders messages by time, then by the order their files were opened, then by their
        /// place in the file.
        /// </summary>
        private static readonly Comparer<LogMessage> ViewOrder = Comparer<LogMessage>.Create((a, b) =>
        {
            int result = a.DateTime.CompareTo(b.DateTime);
            if (result == 0) result = a.File.OpenOrder.CompareTo(b.File.OpenOrder);
            return result != 0 ? result : a.RecordIndex.CompareTo(b.RecordIndex);
        });

        private readonly object sync = new object();
        private readonly List<LogFile> files = new List<LogFile>();
        /// <summary>
        /// The messages of each open file that passed its filter, in file order.
        /// </summary>
        private readonly Dictionary<LogFile, List<LogMessage>> passed = new Dictionary<LogFile, List<LogMessage>>();
        private LogMessage[] view = new LogMessage[0];
        private bool isMemoryMapped;
        private bool filesChanged;
        private int openCount;

        /// <summary>
        /// Applies to the files opened afterwards.
        /// </summary>
        public void SetIsMemoryMapped(bool memoryMapped)
        {
            lock (sync)
            {
                isMemoryMapped = memoryMapped;
            }
        }

        /// <summary>
        /// Returns the file already open under this path, or opens and reads it; null when there
        /// is no such file. A file that cannot be read throws.
        /// </summary>
        public LogFile Open(string path)
        {
            lock (sync)
            {
                var file = files.FirstOrDefault(f => f.FileName == path);
                if (file != null || !File.Exists(path))
                {
                    return file;
                }
                file = new LogFile(path, isMemoryMapped, openCount++);
                file.ReadNew();
                files.Add(file);
                filesChanged = true;
                return file;
            }
        }

        public void Close(LogFile file)
        {
            lock (sync)
            {
                filesChanged |= files.Remove(file);
                passed.Remove(file);
            }
        }

        public void SetFilter(FilterSpec spec)
        {
            lock (sync)
            {
                foreach (var file in files)
                {
                    file.SetFilter(spec[file]);
                }
            }
        }

        public int NumOfMessages
        {
            get { lock (sync) return view.Length; }
        }

        public LogMessage GetMessage(int index)
        {
            lock (sync)
            {
                return index >= 0 && index < view.Length ? view[index] : LogMessage.Null;
            }
        }

        internal bool IsOpen(LogFile file)
        {
            lock (sync)
            {
                return files.Contains(file);
            }
        }

        /// <summary>
        /// Reads what the files gained, rebuilds the view and finds the current and top messages
        /// in it again; where one of them is gone, the next message still shown takes its place.
        /// </summary>
        public RefreshResult Refresh(int currentIndex, int topIndex)
        {
            lock (sync)
            {
                bool newItemsAdded = false;
                bool changed = filesChanged;
                var appended = new List<LogMessage>();
                filesChanged = false;
                foreach (var file in files)
                {
                    var added = file.ReadNew();
                    var filter = file.TakeFilter(out var filterChanged);
                    if (filterChanged || !passed.ContainsKey(file))
                    {
                        var all = file.GetRecords().Where(m => filter == null || filter.Matches(m)).ToList();
                        changed = true;
                        passed[file] = all;
                        newItemsAdded |= added.Count > 0 && all.Count > 0 && all[all.Count - 1].RecordIndex >= added[0].RecordIndex;
                    }
                    else
                    {
                        var shown = added.Where(m => filter == null || filter.Matches(m)).ToList();
                        passed[file].AddRange(shown);
                        appended.AddRange(shown);
                        newItemsAdded |= shown.Count > 0;
                    }
                }
                var oldView = view;
                if (changed)
                {
                    var newView = passed.Values.SelectMany(m => m).ToArray();
                    Array.Sort(newView, ViewOrder);
                    view = newView;
                }
                else if (appended.Count > 0)
                {
                    appended.Sort(ViewOrder);
                    view = Merge(view, appended);
                }
                bool hasChanges = view != oldView && !oldView.SequenceEqual(view);
                return new RefreshResult(currentIndex, MapIndex(oldView, currentIndex), topIndex, MapIndex(oldView, topIndex),
                    view.Length, newItemsAdded, hasChanges);
            }
        }

        /// <summary>
        /// Merges two lists that are each in view order, so appended messages do not make the
        /// whole view be sorted again.
        /// </summary>
        private static LogMessage[] Merge(LogMessage[] sorted, List<LogMessage> added)
        {
            var merged = new LogMessage[sorted.Length + added.Count];
            int i = 0, j = 0;
            for (int k = 0; k < merged.Length; k++)
            {
                merged[k] = j == added.Count || (i < sorted.Length && ViewOrder.Compare(sorted[i], added[j]) <= 0) ? sorted[i++] : added[j++];
            }
            return merged;
        }

        private int MapIndex(LogMessage[] oldView, int index)
        {
            if (index < 0 || index >= oldView.Length || view.Length == 0)
            {
                return index < 0 ? index : Math.Min(index, view.Length - 1);
            }
            int found = Array.BinarySearch(view, oldView[index], ViewOrder);
            return Math.Min(found >= 0 ? found : ~found, view.Length - 1);
        }

        /// <summary>
        /// Searches the view with the given filter alone, from index (included) in the direction;
        /// -1 when no message matches.
        /// </summary>
        public int Find(int index, SearchDirection direction, FilterExpression filter)
        {
            lock (sync)
            {
                int step = direction == SearchDirection.Prev ? -1 : 1;
                for (int i = index; i >= 0 && i < view.Length; i += step)
                {
                    if (filter.Matches(view[i]))
                    {
                        return i;
                    }
                }
                return -1;
            }
        }
    }
}
