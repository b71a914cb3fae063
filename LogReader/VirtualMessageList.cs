using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Rendario.Infra.LogReader
{
    /// <summary>
    /// One row of the message list: the message at a place of the reader's view.
    /// </summary>
    public class VirtualMessage : INotifyPropertyChanged
    {
        private readonly VirtualMessageList owner;

        internal VirtualMessage(VirtualMessageList owner, int index, LogMessage data)
        {
            this.owner = owner;
            Index = index;
            Data = data;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public int Index { get; private set; }

        /// <summary>
        /// The number the list shows, counted from 1.
        /// </summary>
        public int IndexEx => Index + 1;

        public LogMessage Data { get; private set; }

        /// <summary>
        /// Kept on the message itself, so it stays with it when the message moves in the view.
        /// </summary>
        public bool IsBookmarked
        {
            get { return Data.IsBookmarked; }
            set
            {
                Data.IsBookmarked = value;
                owner.UpdateBookmark(Data);
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsBookmarked)));
            }
        }
    }

    /// <summary>
    /// The reader's view as a list for the message list control. Rows are made when first asked
    /// for and kept while they show the same message, so selection and bookmarks survive a
    /// refresh. Count changes only through SetCount.
    /// </summary>
    public class VirtualMessageList : IList, INotifyPropertyChanged
    {
        private readonly LogFileReader reader;
        private readonly Dictionary<int, VirtualMessage> rows = new Dictionary<int, VirtualMessage>();
        private readonly HashSet<LogMessage> bookmarked = new HashSet<LogMessage>();
        private int count;

        public VirtualMessageList(LogFileReader reader)
        {
            this.reader = reader;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public int Count => count;

        /// <summary>
        /// The bookmarked messages of the files still open.
        /// </summary>
        public int BookmarksCount
        {
            get
            {
                lock (bookmarked)
                {
                    bookmarked.RemoveWhere(m => !reader.IsOpen(m.File));
                    return bookmarked.Count;
                }
            }
        }

        internal void UpdateBookmark(LogMessage message)
        {
            lock (bookmarked)
            {
                if (message.IsBookmarked) bookmarked.Add(message);
                else bookmarked.Remove(message);
            }
        }

        public void SetCount(int newCount)
        {
            lock (rows)
            {
                count = newCount;
                foreach (var index in rows.Keys.Where(i => i >= newCount).ToList())
                {
                    rows.Remove(index);
                }
            }
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Count"));
        }

        /// <summary>
        /// An index outside the view gives a row whose message IsNull.
        /// </summary>
        public VirtualMessage this[int index]
        {
            get
            {
                var message = reader.GetMessage(index);
                lock (rows)
                {
                    if (!rows.TryGetValue(index, out var row) || row.Data != message)
                    {
                        row = new VirtualMessage(this, index, message);
                        if (!message.IsNull)
                        {
                            rows[index] = row;
                        }
                    }
                    return row;
                }
            }
        }

        object IList.this[int index]
        {
            get { return this[index]; }
            set { throw new NotSupportedException(); }
        }

        public int IndexOf(object value)
        {
            var row = value as VirtualMessage;
            return row != null && row.Index >= 0 && row.Index < count && this[row.Index] == row ? row.Index : -1;
        }

        public bool Contains(object value) => IndexOf(value) >= 0;

        public IEnumerator GetEnumerator()
        {
            for (int i = 0; i < count; i++)
            {
                yield return this[i];
            }
        }

        public bool IsReadOnly => true;
        public bool IsFixedSize => false;
        public bool IsSynchronized => false;
        public object SyncRoot => this;

        public int Add(object value) => throw new NotSupportedException();
        public void Clear() => throw new NotSupportedException();
        public void Insert(int index, object value) => throw new NotSupportedException();
        public void Remove(object value) => throw new NotSupportedException();
        public void RemoveAt(int index) => throw new NotSupportedException();
        public void CopyTo(Array array, int index)
        {
            for (int i = 0; i < count; i++)
            {
                array.SetValue(this[i], index + i);
            }
        }
    }
}
