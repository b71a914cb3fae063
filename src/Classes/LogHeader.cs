using System;
using System.Collections.ObjectModel;

namespace Rendario.Infra.LogViewer.Classes
{
    /// <summary>
    /// One column of the message list. BindName is the member of LogMessage the column shows (for
    /// IndexEx, of VirtualMessage).
    /// </summary>
    [Serializable]
    public class LogHeader
    {
        /// <summary>
        /// Needed by serializers that create the object empty and then set its properties.
        /// </summary>
        public LogHeader()
        {
        }

        public LogHeader(LogHeaderColumnType columnType, string bindName, bool isVisible, uint width, bool isSearchable)
        {
            ColumnType = columnType;
            BindName = bindName;
            IsVisible = isVisible;
            Width = width;
            IsSearchable = isSearchable;
        }

        public LogHeaderColumnType ColumnType { get; set; }
        public string BindName { get; set; }
        public bool IsVisible { get; set; }
        public uint Width { get; set; }
        public bool IsSearchable { get; set; }
    }

    /// <summary>
    /// The columns of the message list in their order; saved with the settings.
    /// </summary>
    [Serializable]
    public class LogHeaderList : ObservableCollection<LogHeader>
    {
        /// <summary>
        /// Clearing first means calling this on a list read from settings replaces its columns
        /// instead of adding to them.
        /// </summary>
        public void SetDefaultColumnHeader()
        {
            Clear();
            // The order of these calls is the column order of the list.
            Add(new LogHeader(LogHeaderColumnType.Bookmark, "Bookmark", true, 24, false));
            Add(new LogHeader(LogHeaderColumnType.IndexEx, "IndexEx", true, 60, false));
            // The icon column binds to the numeric code, not to the severity name.
            Add(new LogHeader(LogHeaderColumnType.SeverityIcon, "SeverityCode", true, 32, false));
            Add(new LogHeader(LogHeaderColumnType.Severity, "Severity", true, 90, true));
            Add(new LogHeader(LogHeaderColumnType.LogDate, "LogDate", true, 160, true));
            Add(new LogHeader(LogHeaderColumnType.LogFileName, "LogFileName", false, 120, false));
            Add(new LogHeader(LogHeaderColumnType.Originator, "Originator", true, 120, true));
            Add(new LogHeader(LogHeaderColumnType.Message, "Message", true, 500, true));
            Add(new LogHeader(LogHeaderColumnType.Category, "Category", false, 150, true));
            // Binds to MessageTypeString, not to a member named after the column type.
            Add(new LogHeader(LogHeaderColumnType.MessageType, "MessageTypeString", false, 110, false));
            Add(new LogHeader(LogHeaderColumnType.ProcessID, "ProcessID", true, 70, true));
            Add(new LogHeader(LogHeaderColumnType.ThreadID, "ThreadID", true, 70, true));
        }
    }
}
