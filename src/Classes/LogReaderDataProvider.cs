using System;
using System.Collections.Generic;
using System.Linq;
using Rendario.Infra.LogReader;

namespace Rendario.Infra.LogViewer.Classes
{
    /// <summary>
    /// Severities and categories of the logging and the infrastructure messages, and the process
    /// and thread ids of a set of files.
    /// </summary>
    public class LogReaderDataProvider
    {
        public const uint LoggingAllCategoriesMask = 0xFFFFFFFF;
        public const uint InfraAllCategoriesMask = 0xFF0FFFFF;

        public static readonly KeyValuePair<uint, string>[] LoggingSeverityNames = LogMessage.SeverityNames;
        public static readonly KeyValuePair<uint, string>[] InfraSeverityNames = LogMessage.SeverityNames;
        public static readonly uint[] LoggingSeverityIDs = LoggingSeverityNames.Select(s => s.Key).ToArray();
        public static readonly uint[] InfraSeverityIDs = InfraSeverityNames.Select(s => s.Key).ToArray();

        /// <summary>
        /// The "All" entry comes first, its key the mask of all categories of the family.
        /// </summary>
        public static readonly KeyValuePair<uint, string>[] LoggingCategoryNames = CategoryNames(LoggingAllCategoriesMask);
        public static readonly KeyValuePair<uint, string>[] InfraCategoryNames = CategoryNames(InfraAllCategoriesMask);

        private readonly List<LogFile> files;

        public LogReaderDataProvider(IEnumerable<LogFile> files)
        {
            this.files = files.ToList();
        }

        public IEnumerable<Tuple<uint, uint>> AllProcessThreadIDs
        {
            get { return files.SelectMany(f => f.GetProcessThreadIDs().Values).SelectMany(ids => ids).Distinct(); }
        }

        private static KeyValuePair<uint, string>[] CategoryNames(uint allMask)
        {
            return new[] { new KeyValuePair<uint, string>(allMask, "All") }
                .Concat(LogMessage.CategoryNames.Where(c => (c.Key & allMask) != 0))
                .ToArray();
        }
    }
}
