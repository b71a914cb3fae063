using System;
using System.Collections.Generic;
using System.IO;
using System.IO.MemoryMappedFiles;
using System.Linq;
using System.Text;

namespace Rendario.Infra.LogReader
{
    /// <summary>
    /// One open log file: its records, read on Open and then from where the last read ended, and
    /// the filter its messages are judged by. The file is a text buffer that a writer may have
    /// allocated ahead: everything from the first NUL byte on is not written yet.
    /// </summary>
    public class LogFile
    {
        public class Profile
        {
            public string Name { get; internal set; } = string.Empty;
        }

        private const string ProfileTag = "#profile ";

        private readonly List<LogMessage> records = new List<LogMessage>();
        private readonly bool isMemoryMapped;
        private long readOffset;
        private DateTime minDateTime;
        private DateTime maxDateTime;
        /// <summary>
        /// The message times in order, kept until records are added.
        /// </summary>
        private List<DateTime> sortedTimes = new List<DateTime>();
        private LogFilter filter;
        /// <summary>
        /// Set when the filter changed, so the reader judges every record again.
        /// </summary>
        private bool filterChanged;

        internal LogFile(string fileName, bool memoryMapped, int openOrder)
        {
            FileName = fileName;
            isMemoryMapped = memoryMapped;
            OpenOrder = openOrder;
            LogProfile = new Profile();
        }

        /// <summary>
        /// Tells files opened earlier from later ones, for messages of the same time.
        /// </summary>
        internal int OpenOrder { get; private set; }


        public string FileName { get; private set; }
        public long FileSize { get; private set; }
        public DateTime FileDate { get; private set; }
        public Profile LogProfile { get; private set; }

        public int NumOfMessages { get { lock (records) return records.Count; } }

        public DateTime MinDateTime { get { lock (records) return minDateTime; } }

        public DateTime MaxDateTime { get { lock (records) return maxDateTime; } }

        public bool HasInfraLoggingMessages { get { lock (records) return records.Any(r => r.IsInfra); } }

        internal List<LogMessage> GetRecords()
        {
            lock (records)
            {
                return records.ToList();
            }
        }

        /// <summary>
        /// The filter, and whether it changed since the last call.
        /// </summary>
        internal LogFilter TakeFilter(out bool changed)
        {
            lock (records)
            {
                changed = filterChanged;
                filterChanged = false;
                return filter;
            }
        }

        public void SetFilter(LogFilter logFilter)
        {
            lock (records)
            {
                filter = logFilter;
                filterChanged = true;
            }
        }

        public Dictionary<MessageType, HashSet<string>> GetOriginatorsUniqueValues()
        {
            lock (records)
            {
                return records.GroupBy(r => r.MessageType).ToDictionary(g => g.Key, g => new HashSet<string>(g.Select(r => r.Originator)));
            }
        }

        public Dictionary<MessageType, HashSet<Tuple<uint, uint>>> GetProcessThreadIDs()
        {
            lock (records)
            {
                return records.GroupBy(r => r.MessageType).ToDictionary(g => g.Key,
                    g => new HashSet<Tuple<uint, uint>>(g.Select(r => Tuple.Create(r.ProcessID, r.ThreadID))));
            }
        }

        /// <summary>
        /// Without splitting, one interval from the first to the last message time (none for a
        /// file without messages); with splitting, the sorted message times are cut wherever two
        /// neighbours lie more than the granularity apart.
        /// </summary>
        public List<Tuple<DateTime, DateTime>> GetMessageTimeIntervals(bool splitFiles, TimeSpan granularity)
        {
            var intervals = new List<Tuple<DateTime, DateTime>>();
            List<DateTime> times;
            lock (records)
            {
                if (sortedTimes.Count != records.Count)
                {
                    sortedTimes = records.Select(r => r.DateTime).ToList();
                    sortedTimes.Sort();
                }
                times = sortedTimes;
            }
            if (times.Count == 0)
            {
                return intervals;
            }
            if (!splitFiles)
            {
                intervals.Add(Tuple.Create(times[0], times[times.Count - 1]));
                return intervals;
            }
            var start = times[0];
            for (int i = 1; i < times.Count; i++)
            {
                if (times[i] - times[i - 1] > granularity)
                {
                    intervals.Add(Tuple.Create(start, times[i - 1]));
                    start = times[i];
                }
            }
            intervals.Add(Tuple.Create(start, times[times.Count - 1]));
            return intervals;
        }

        /// <summary>
        /// Reads the text written since the last read and returns the records it held. Only
        /// complete lines are taken, or a last line that already parses, so a line the writer is
        /// still writing is read again next time.
        /// </summary>
        internal List<LogMessage> ReadNew()
        {
            var added = new List<LogMessage>();
            lock (records)
            {
                var info = new FileInfo(FileName);
                info.Refresh();
                FileSize = info.Length;
                FileDate = info.LastWriteTime;
                if (FileSize <= readOffset)
                {
                    return added;
                }
                var bytes = ReadUsedBytes(readOffset, FileSize - readOffset);
                int used = bytes.Length;
                int start = 0;
                while (start < used)
                {
                    int end = Array.IndexOf(bytes, (byte)'\n', start, used - start);
                    var line = Encoding.UTF8.GetString(bytes, start, (end < 0 ? used : end) - start);
                    var message = ParseLine(line);
                    if (end < 0 && message == null)
                    {
                        break;
                    }
                    if (message != null)
                    {
                        records.Add(message);
                        added.Add(message);
                        minDateTime = records.Count == 1 || message.DateTime < minDateTime ? message.DateTime : minDateTime;
                        maxDateTime = records.Count == 1 || message.DateTime > maxDateTime ? message.DateTime : maxDateTime;
                    }
                    start = end < 0 ? used : end + 1;
                }
                readOffset += start;
            }
            return added;
        }

        private LogMessage ParseLine(string line)
        {
            if (readOffset == 0 && records.Count == 0 && line.StartsWith(ProfileTag, StringComparison.Ordinal))
            {
                LogProfile.Name = line.Substring(ProfileTag.Length).TrimEnd('\r');
                return null;
            }
            return LogMessage.Parse(this, records.Count, line);
        }

        /// <summary>
        /// Reads the written part from the offset on, up to the first NUL byte or the end, through
        /// a memory-mapped view or a plain stream; both share the file with the writer.
        /// </summary>
        private byte[] ReadUsedBytes(long offset, long count)
        {
            var used = new MemoryStream();
            using (var stream = new FileStream(FileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete))
            using (var map = isMemoryMapped ? MemoryMappedFile.CreateFromFile(stream, null, 0, MemoryMappedFileAccess.Read, HandleInheritability.None, true) : null)
            using (var source = map != null ? map.CreateViewStream(offset, count, MemoryMappedFileAccess.Read) : (Stream)stream)
            {
                if (map == null)
                {
                    stream.Seek(offset, SeekOrigin.Begin);
                }
                var buffer = new byte[65536];
                int read;
                while (used.Length < count && (read = source.Read(buffer, 0, (int)Math.Min(buffer.Length, count - used.Length))) > 0)
                {
                    int end = Array.IndexOf(buffer, (byte)0, 0, read);
                    used.Write(buffer, 0, end < 0 ? read : end);
                    if (end >= 0)
                    {
                        break;
                    }
                }
            }
            return used.ToArray();
        }
    }
}
