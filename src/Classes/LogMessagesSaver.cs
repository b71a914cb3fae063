/*
 * Turns VirtualMessage items into tab-separated text lines, one per message, using only the
 * columns marked visible in the header list. The lines are either written to a file with progress
 * reporting or returned as one string for copying. Both paths go through LogMessageToString, so
 * file and copied output share one column layout. File writing runs directly or on a thread-pool
 * task. Errors while writing are shown in a message box rather than thrown to the caller.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using Rendario.Infra.LogReader;

namespace Rendario.Infra.LogViewer.Classes
{
    /// <summary>
    /// Saves log items to a file
    /// </summary>
    public static class LogMessagesSaver
    {
        /// <summary>
        /// Saves log items to a file asynchronously
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="itemsToSave"></param>
        /// <param name="count"></param>
        /// <param name="logHeaders"></param>
        /// <param name="progressAction"></param>
        /// <returns></returns>
        public static Task SaveLogItemsToFileAsync(
            string filename,
            IEnumerable<VirtualMessage> itemsToSave,
            int count,
            LogViewer.Classes.LogHeaderList logHeaders,
            Action<int> progressAction)
        {
            // The task runs the synchronous save; write errors are shown by that method, not
            // surfaced through the task.
            return Task.Run(() => { SaveLogItemsToFile(filename, itemsToSave, count, logHeaders, progressAction); });
        }

        /// <summary>
        /// Saves the data to a file
        /// </summary>
        /// <param name="filename"></param>
        /// <param name="itemsToSave"></param>
        /// <param name="count"></param>
        /// <param name="logHeaders"></param>
        /// <param name="progressAction"></param>
        public static void SaveLogItemsToFile(
            string filename,
            IEnumerable<VirtualMessage> itemsToSave,
            int count,
            LogViewer.Classes.LogHeaderList logHeaders,
            Action<int> progressAction)
        {
            StreamWriter sw = null;
            try
            {
                sw = new StreamWriter(filename);
                // Progress is the percentage of items consumed so far, by integer division: with
                // count 4 the callback gets 25, 50, 75 and 100. Count must be positive when items
                // exist; a count of zero makes the division throw, and the catch below reports it.
                var progressDenominator = count;
                var progressNumerator = 0;
                var line = new StringBuilder();
                foreach (var logItem in itemsToSave)
                {
                    // Null items are counted toward progress before being skipped, so the
                    // percentage still reaches 100 when count includes them.
                    progressNumerator++;
                    line.Clear();
                    progressAction.Invoke(progressNumerator * 100 / progressDenominator);
                    if (null == logItem) continue;
                    // LogMessageToString appends to the cleared builder, and WriteLine ends each
                    // message line.
                    LogMessageToString(line, logItem.Data, logHeaders);
                    sw.WriteLine(line.ToString());
                }
                sw.Flush();
            }
            catch (Exception excp)
            {
                System.Windows.MessageBox.Show(excp.ToString(), "Export to File Error", System.Windows.MessageBoxButton.OK, MessageBoxImage.Hand);
            }
            finally
            {
                // sw is null only when the StreamWriter constructor failed, for instance on an
                // invalid path.
                if (null != sw)
                {
                    sw.Close();

                    // Release resources used by this StreamWriter instance.
                    sw.Dispose();
                }
                // Progress is reset to 0 after both success and failure.
                progressAction.Invoke(0);

            }
        }

        /// <summary>
        /// Gets the selected items as a string separated by new lines
        /// </summary>
        public static string GetSelectedListViewItem(IEnumerable<VirtualMessage> itemsToSave, LogViewer.Classes.LogHeaderList logHeaders)
        {
            var clipboardContent = new StringBuilder();
            // Copied lines are sorted by message time, not kept in selection order; null items
            // sort first and are skipped.
            foreach (var item in itemsToSave.OrderBy(x => x?.Data.DateTime))
            {
                if(null == item) continue;
                LogMessageToString(clipboardContent, item.Data, logHeaders);
                // Each copied message ends in a tab followed by a newline.
                clipboardContent.Append(Environment.NewLine);
            }
            return clipboardContent.ToString();
        }

        /// <summary>
        /// Appends one field per header in header order, each followed by a tab, hidden headers
        /// included with an empty field, so positions match the header list. For headers date,
        /// severity (hidden) and message the result is the date, tab, tab, the message, tab.
        /// </summary>
        private static void LogMessageToString(StringBuilder content, LogMessage logMessage, LogViewer.Classes.LogHeaderList logHeaders)
        {
            for (var i = 0; i < logHeaders.Count; i++)
            {
                if (!logHeaders[i].IsVisible)
                {
                    // Nothing to do
                }
                else
                {
                    // Column types not listed in this switch also give an empty field.
                    switch (logHeaders[i].ColumnType)
                    {
                        case LogHeaderColumnType.LogDate:
                            content.Append(logMessage.LogDate);
                            break;
                            
                        case LogHeaderColumnType.Severity:
                            content.Append(logMessage.Severity);
                            break;
                            
                        case LogHeaderColumnType.SeverityIcon:
                            // The icon column writes the fixed text SeverityIcon rather than any
                            // message value.
                            content.Append("SeverityIcon");
                            break;
                            
                        case LogHeaderColumnType.Originator:
                            content.Append(logMessage.Originator);
                            break;
                            
                        case LogHeaderColumnType.LogFileName:
                            content.Append(logMessage.LogFileName);
                            break;
                            
                        case LogHeaderColumnType.Category:
                            content.Append(logMessage.Category);
                            break;
                            
                        case LogHeaderColumnType.Message:
                            content.Append(logMessage.Message);
                            break;
                            
                        case LogHeaderColumnType.ProcessID:
                            content.Append(logMessage.ProcessID);
                            break;
                            
                        case LogHeaderColumnType.ThreadID:
                            content.Append(logMessage.ThreadID);
                            break;
                    }
                }
                // Tab-delimited
                content.Append("\t");
            }
        }

        /// <summary>
        /// Exports the contents to a file generically.  Console output handles newlines better than the listview output, and .csv treats newlines as record delimiters.
        /// </summary>
        /// <param name="FilePath"></param>
        /// <param name="Content"></param>
        private static void ExportToTxt(string FilePath, string Content)
        {
            StreamWriter sw = new StreamWriter(FilePath);
            try
            {
                sw.WriteLine(Content);
                sw.Flush();
            }
            catch (Exception excp)
            {
                MessageBox.Show(excp.ToString(), "Export to File Error", System.Windows.MessageBoxButton.OK, MessageBoxImage.Error);
            }
            finally
            {
                sw.Close();

                // Release resources used by this StreamWriter instance.
                sw.Dispose();
            }
        }
    }
}
