using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Rendario.Infra.LogReader
{
    public enum BinaryOperator
    {
        And
    }

    /// <summary>
    /// How a filter judges what it looks for: Include, Infra and Content pass a message where it
    /// is found, Exclude and Formatted where it is not.
    /// </summary>
    public enum FilterType
    {
        Include,
        Exclude,
        Content,
        Formatted,
        Infra
    }

    /// <summary>
    /// A condition on one message; the filters of a file are trees of these.
    /// </summary>
    [Serializable]
    public abstract class FilterExpression
    {
        protected FilterExpression(FilterType type)
        {
            Type = type;
        }

        public FilterType Type { get; private set; }

        protected bool IsNegative => Type == FilterType.Exclude || Type == FilterType.Formatted;

        public abstract bool Matches(LogMessage message);
    }

    [Serializable]
    public class BinaryExpression : FilterExpression
    {
        public BinaryExpression(FilterExpression lhs, BinaryOperator op, FilterExpression rhs)
            : this(lhs, op, rhs, FilterType.Include)
        {
        }

        public BinaryExpression(FilterExpression lhs, BinaryOperator op, FilterExpression rhs, FilterType type)
            : base(type)
        {
            Left = lhs;
            Operator = op;
            Right = rhs;
        }

        public FilterExpression Left { get; set; }
        public BinaryOperator Operator { get; private set; }
        public FilterExpression Right { get; set; }

        public override bool Matches(LogMessage message)
        {
            return (Left == null || Left.Matches(message)) && (Right == null || Right.Matches(message));
        }
    }

    /// <summary>
    /// Looks for a pattern in one text of the message: a substring, or a regular expression when
    /// UseRegex is set; case-insensitive unless CaseSensitive. An empty pattern is found
    /// everywhere.
    /// </summary>
    [Serializable]
    public abstract class TextFilter : FilterExpression
    {
        private string pattern;
        private bool caseSensitive;
        private bool useRegex;
        private bool isUpdated;
        [NonSerialized]
        private Regex regex;

        protected TextFilter(string pattern, bool caseSensitive, bool useRegex, FilterType type)
            : base(type)
        {
            this.pattern = pattern ?? string.Empty;
            this.caseSensitive = caseSensitive;
            this.useRegex = useRegex;
        }

        public string Pattern { get { return pattern; } set { Update(ref pattern, value ?? string.Empty); } }
        public bool CaseSensitive { get { return caseSensitive; } set { Update(ref caseSensitive, value); } }
        public bool UseRegex { get { return useRegex; } set { Update(ref useRegex, value); } }

        /// <summary>
        /// True when the pattern or one of its options changed since the last read.
        /// </summary>
        public bool IsUpdated
        {
            get
            {
                var updated = isUpdated;
                isUpdated = false;
                return updated;
            }
        }

        private void Update<T>(ref T field, T value)
        {
            if (!EqualityComparer<T>.Default.Equals(field, value))
            {
                field = value;
                isUpdated = true;
                regex = null;
            }
        }

        protected abstract string TextOf(LogMessage message);

        public override bool Matches(LogMessage message)
        {
            return IsFound(TextOf(message) ?? string.Empty) != IsNegative;
        }

        private bool IsFound(string text)
        {
            if (pattern.Length == 0)
            {
                return true;
            }
            if (!useRegex)
            {
                return text.IndexOf(pattern, caseSensitive ? StringComparison.Ordinal : StringComparison.OrdinalIgnoreCase) >= 0;
            }
            if (regex == null)
            {
                regex = RegexValidator.Compile(pattern, caseSensitive);
            }
            return regex.IsMatch(text);
        }
    }

    [Serializable]
    public class MessageTextFilter : TextFilter
    {
        public MessageTextFilter(string pattern)
            : this(pattern, false, false, FilterType.Include)
        {
        }

        public MessageTextFilter(string pattern, bool caseSensitive, bool useRegex, FilterType type)
            : base(pattern, caseSensitive, useRegex, type)
        {
        }

        protected override string TextOf(LogMessage message) => message.Message;
    }

    [Serializable]
    public class OriginatorTextFilter : TextFilter
    {
        public OriginatorTextFilter(string pattern, bool caseSensitive, bool useRegex, FilterType type)
            : base(pattern, caseSensitive, useRegex, type)
        {
        }

        protected override string TextOf(LogMessage message) => message.Originator;
    }

    /// <summary>
    /// A set of originators: Exclude hides the messages of the listed ones, Include passes only
    /// theirs. An empty Include set passes everything.
    /// </summary>
    [Serializable]
    public class OriginatorFilter : FilterExpression
    {
        public OriginatorFilter(FilterType type)
            : base(type)
        {
            Values = new HashSet<string>();
        }

        public HashSet<string> Values { get; private set; }

        public void Add(HashSet<string> values)
        {
            Values.UnionWith(values);
        }

        public void Remove(HashSet<string> values)
        {
            Values.ExceptWith(values);
        }

        public override bool Matches(LogMessage message)
        {
            if (IsNegative)
            {
                return !Values.Contains(message.Originator);
            }
            return Values.Count == 0 || Values.Contains(message.Originator);
        }
    }

    /// <summary>
    /// Process ids and (process id, thread id) pairs. Exclude hides a message whose process or
    /// pair is listed. Include passes a message whose pair is listed, or whose process is listed
    /// while no pair of that process is; empty sets pass everything.
    /// </summary>
    [Serializable]
    public class ProcessThreadFilter : FilterExpression
    {
        public ProcessThreadFilter(FilterType type)
            : base(type)
        {
            ProcessIDs = new HashSet<uint>();
            ProcessThreadIDs = new HashSet<Tuple<uint, uint>>();
        }

        public HashSet<uint> ProcessIDs { get; set; }
        public HashSet<Tuple<uint, uint>> ProcessThreadIDs { get; set; }

        public void AddProcessIDs(HashSet<uint> ids)
        {
            ProcessIDs.UnionWith(ids);
        }

        public void RemoveProcessIDs(HashSet<uint> ids)
        {
            ProcessIDs.ExceptWith(ids);
        }

        public void AddProcessThreadIDs(HashSet<Tuple<uint, uint>> ids)
        {
            ProcessThreadIDs.UnionWith(ids);
        }

        public void RemoveProcessThreadIDs(HashSet<Tuple<uint, uint>> ids)
        {
            ProcessThreadIDs.ExceptWith(ids);
        }

        public override bool Matches(LogMessage message)
        {
            bool pairListed = ProcessThreadIDs.Contains(Tuple.Create(message.ProcessID, message.ThreadID));
            if (IsNegative)
            {
                return !pairListed && !ProcessIDs.Contains(message.ProcessID);
            }
            if (ProcessIDs.Count == 0 && ProcessThreadIDs.Count == 0)
            {
                return true;
            }
            return pairListed
                || (ProcessIDs.Contains(message.ProcessID) && !ProcessThreadIDs.Any(p => p.Item1 == message.ProcessID));
        }
    }

    /// <summary>
    /// Category masks per severity: a message passes when, for a severity id whose bits are all
    /// in its severity, the mask of that id shares a bit with its categories.
    /// </summary>
    [Serializable]
    public class SeverityCategoryFilter : FilterExpression
    {
        public SeverityCategoryFilter(uint[] severityIds, uint allCategoriesMask, uint initialCategoryMask)
            : this(severityIds, allCategoriesMask, initialCategoryMask, FilterType.Include)
        {
        }

        public SeverityCategoryFilter(uint[] severityIds, uint allCategoriesMask, uint initialCategoryMask, FilterType type)
            : base(type)
        {
            Masks = new Dictionary<uint, uint>();
            foreach (var id in severityIds)
            {
                Masks[id] = initialCategoryMask;
            }
            AllSeveritiesMask = severityIds.Aggregate(0u, (all, id) => all | id);
        }

        public Dictionary<uint, uint> Masks { get; private set; }

        public uint AllSeveritiesMask { get; private set; }

        public uint this[uint severityId]
        {
            get { return Masks[severityId]; }
            set { Masks[severityId] = value; }
        }

        public override bool Matches(LogMessage message)
        {
            return Masks.Any(m => (message.SeverityCode & m.Key) == m.Key && (m.Value & message.CategoryCode) != 0);
        }
    }

    /// <summary>
    /// Passes the messages from Start to End, both included.
    /// </summary>
    [Serializable]
    public class DateTimeFilter : FilterExpression
    {
        public DateTimeFilter(DateTime start, DateTime end, FilterType type)
            : base(type)
        {
            Start = start;
            End = end;
        }

        public DateTime Start { get; set; }
        public DateTime End { get; set; }

        public override bool Matches(LogMessage message)
        {
            return Start <= message.DateTime && message.DateTime <= End;
        }
    }

    /// <summary>
    /// The filter of one file: one expression for the logging messages, one for the
    /// infrastructure messages; a null expression passes everything.
    /// </summary>
    [Serializable]
    public class LogFilter
    {
        public FilterExpression ApplicationMsgFilter { get; set; }
        public FilterExpression InfrastructureMsgFilter { get; set; }

        public bool IsEmptyFilter => ApplicationMsgFilter == null && InfrastructureMsgFilter == null;

        public bool Matches(LogMessage message)
        {
            var root = message.IsInfra ? InfrastructureMsgFilter : ApplicationMsgFilter;
            return root == null || root.Matches(message);
        }
    }

    /// <summary>
    /// The filters of all files, kept by file name, so an entry outlives closing the file and
    /// serves the file object of the same path opened again.
    /// </summary>
    public class FilterSpec
    {
        private readonly Dictionary<string, LogFilter> filters = new Dictionary<string, LogFilter>();

        /// <summary>
        /// Never null: a file without an entry gets an empty filter, which is kept.
        /// </summary>
        public LogFilter this[LogFile file]
        {
            get
            {
                lock (filters)
                {
                    if (!filters.TryGetValue(file.FileName, out var filter))
                    {
                        filters[file.FileName] = filter = new LogFilter();
                    }
                    return filter;
                }
            }
            set
            {
                lock (filters)
                {
                    filters[file.FileName] = value;
                }
            }
        }

        public T GetLogFilterT<T>(LogFile file) where T : LogFilter, new()
        {
            lock (filters)
            {
                if (!(filters.TryGetValue(file.FileName, out var filter) && filter is T typed))
                {
                    filters[file.FileName] = typed = new T();
                }
                return typed;
            }
        }

        public void Clear(LogFile file)
        {
            lock (filters)
            {
                filters.Remove(file.FileName);
            }
        }
    }
}
