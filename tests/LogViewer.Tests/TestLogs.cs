using System;
using System.IO;
using System.Linq;
using Rendario.Infra.LogReader;

namespace LogViewer.Tests
{
    /// <summary>
    /// Writes log files in the reader's format into a temporary folder that is deleted after the
    /// test.
    /// </summary>
    public sealed class TestLogs : IDisposable
    {
        public string Folder { get; } = Directory.CreateTempSubdirectory("logviewer-tests").FullName;

        public static string Line(string time, string message, uint severity = 1, uint category = 1,
            string originator = "Orig", uint pid = 1, uint tid = 1, string type = "StandardLogging")
        {
            return $"2026-01-01 {time}.000\t{type}\t{severity}\t0x{category:X8}\t{originator}\t{pid}\t{tid}\t{message}\n";
        }

        public string Write(string name, params string[] lines)
        {
            var path = Path.Combine(Folder, name);
            File.WriteAllText(path, string.Concat(lines));
            return path;
        }

        public static void Append(string path, params string[] lines)
        {
            File.AppendAllText(path, string.Concat(lines));
        }

        /// <summary>
        /// The messages of the reader's view after a refresh, as their text.
        /// </summary>
        public static string[] View(LogFileReader reader)
        {
            reader.Refresh(-1, -1);
            return Enumerable.Range(0, reader.NumOfMessages).Select(i => reader.GetMessage(i).Message).ToArray();
        }

        public void Dispose()
        {
            Directory.Delete(Folder, true);
        }
    }
}
