/*
 * Enumerates the columns a log header can show; the Serializable attribute lets these values take
 * part in binary serialization.
 */
using System;

namespace Rendario.Infra.LogViewer.Classes
{
    [Serializable]
    public enum LogHeaderColumnType
    {
        Bookmark,
        IndexEx,
        Severity,
        SeverityIcon,
        LogDate,
        LogFileName,
        Originator,
        Message,
        Category, 
        MessageType,
        ProcessID,
        ThreadID,
    }
} 
