using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Rendario.Infra.LogReader
{
    /// <summary>
    /// The log files being written now: the *.log files of the active-log folder, which the
    /// environment variable LOGVIEWER_ACTIVE_LOGS names (by default RENDARIO/logs in the common
    /// application data folder).
    /// </summary>
    public static class ActiveLogFiles
    {
        public const string FolderVariable = "LOGVIEWER_ACTIVE_LOGS";

        public static List<string> GetActiveFiles()
        {
            var folder = Environment.GetEnvironmentVariable(FolderVariable);
            if (string.IsNullOrEmpty(folder))
            {
                folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "RENDARIO", "logs");
            }
            if (!Directory.Exists(folder))
            {
                return new List<string>();
            }
            return Directory.GetFiles(Path.GetFullPath(folder), "*.log").ToList();
        }
    }
}
