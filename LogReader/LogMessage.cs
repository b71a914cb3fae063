using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace Rendario.Infra.LogReader
{
    /// <summary>
    /// One record of a log file. A line of the file holds, separated by tabs: time
    /// (yyyy-MM-dd HH:mm:ss.fff), message type, severity (decimal bits), category mask (hex),
    /// originator, process id, thread id and the message text, which runs to the end of the line.
    /// </summary>
    public class LogMessage
    {
        public const string DateFormat = "yyyy-MM-dd HH:mm:ss.fff";

        /// <summary>
        /// Severity bits and their names; a message shows the name of its highest set bit.
        /// </summary>
        public static readonly KeyValuePair<uint, string>[] SeverityNames =
        {
            new KeyValuePair<uint, string>(8, "Fatal"),
            new KeyValuePair<uint, string>(4, "Error"),
            new KeyValuePair<uint, string>(2, "Warning"),
            new KeyValuePair<uint, string>(1, "Informational"),
        };

        /// <summary>
        /// Friendly names of the category bits, lowest bit first.
        /// </summary>
        public static readonly KeyValuePair<uint, string>[] CategoryNames = new[]
        {
            "State change", "Parameter", "Method invocation", "Method parameter", "Synchronization",
            "Notification", "Internal parameter", "Startup", "Configuration", "Communication",
            "Hardware", "Process", "Internal error", "Decision point",
        }.Select((name, bit) => new KeyValuePair<uint, string>(1u << bit, name))
        .Concat(new[] { "End user", "Service", "Manufacturing" }.Select((name, bit) => new KeyValuePair<uint, string>(0x00100000u << bit, name)))
        .Concat(Enumerable.Range(0, 8).Select(bit => new KeyValuePair<uint, string>(0x01000000u << bit, "Develop " + (bit + 1))))
        .ToArray();

        /// <summary>
        /// What GetMessage hands out for an index outside the view. Its time is the latest
        /// possible, so a caller looking for the message nearest to a time never picks it.
        /// </summary>
        internal static readonly LogMessage Null = new LogMessage(null, -1, DateTime.MaxValue, MessageType.StandardLogging, 0, 0, string.Empty, 0, 0, string.Empty);

        internal LogMessage(LogFile file, int recordIndex, DateTime dateTime, MessageType type, uint severity, uint category,
            string originator, uint processId, uint threadId, string message)
        {
            File = file;
            RecordIndex = recordIndex;
            DateTime = dateTime;
            MessageType = type;
            SeverityCode = severity;
            CategoryCode = category;
            Originator = originator;
            ProcessID = processId;
            ThreadID = threadId;
            Message = message;
        }

        /// <summary>
        /// Position of the record in its file; with the file's open order it breaks ties between
        /// messages of the same time.
        /// </summary>
        internal int RecordIndex { get; private set; }

        internal bool IsBookmarked { get; set; }

        public bool IsNull => File == null;
        public LogFile File { get; private set; }
        public DateTime DateTime { get; private set; }
        public MessageType MessageType { get; private set; }
        public uint SeverityCode { get; private set; }
        public uint CategoryCode { get; private set; }
        public string Originator { get; private set; }
        public uint ProcessID { get; private set; }
        public uint ThreadID { get; private set; }
        public string Message { get; private set; }

        public string LogDate => IsNull ? string.Empty : DateTime.ToString(DateFormat, CultureInfo.InvariantCulture);

        public string Severity => SeverityNames.FirstOrDefault(s => (SeverityCode & s.Key) != 0).Value ?? string.Empty;

        public string Category => string.Join(", ", CategoryNames.Where(c => (CategoryCode & c.Key) != 0).Select(c => c.Value));

        public string MessageTypeString => IsNull ? string.Empty : TypeNames[(int)MessageType];

        public string LogFileName => IsNull ? string.Empty : Path.GetFileName(File.FileName);

        private static readonly string[] TypeNames = { "StandardLogging", "Diagnostic", "InfraStateTracking", "InfraLifecycle" };

        internal bool IsInfra => MessageType == MessageType.InfraStateTracking || MessageType == MessageType.InfraLifecycle;

        /// <summary>
        /// Parses one line of a log file; returns null when it is not a record.
        /// </summary>
        internal static LogMessage Parse(LogFile file, int recordIndex, string line)
        {
            var fields = line.TrimEnd('\r').Split('\t', 8);
            if (fields.Length < 8
                || !DateTime.TryParseExact(fields[0], DateFormat, CultureInfo.InvariantCulture, DateTimeStyles.None, out var time)
                || !Array.Exists(TypeNames, n => n == fields[1])
                || !uint.TryParse(fields[2], NumberStyles.None, CultureInfo.InvariantCulture, out var severity)
                || !uint.TryParse(fields[3].StartsWith("0x", StringComparison.OrdinalIgnoreCase) ? fields[3].Substring(2) : fields[3],
                        NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out var category)
                || !uint.TryParse(fields[5], NumberStyles.None, CultureInfo.InvariantCulture, out var pid)
                || !uint.TryParse(fields[6], NumberStyles.None, CultureInfo.InvariantCulture, out var tid))
            {
                return null;
            }
            var type = (MessageType)Array.IndexOf(TypeNames, fields[1]);
            return new LogMessage(file, recordIndex, time, type, severity, category, fields[4], pid, tid, fields[7]);
        }
    }
}
