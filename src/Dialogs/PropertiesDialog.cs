/*
 * Shows one log message's fields and can exclude that message's category from the filter for its
 * file. Excluding adjusts the category masks for the matching severities, saves them, and sets
 * ApplyFilter. The caller reads ApplyFilter after the dialog closes to decide whether to reapply
 * filtering.
 */
using Rendario.Infra.LogReader;
using System.Windows;
using Rendario.Infra.LogViewer.Classes;

namespace Rendario.Infra.LogViewer.Dialogs
{
    /// <summary>
    /// Summary description for PropertiesDialog.
    /// </summary>
    public partial class PropertiesDialog : Window
    {
        private LogMessage message;
        private LogManager manager;
        private bool applyFilter;
        public PropertiesDialog(LogMessage msg, LogManager logManager)
        {
            InitializeComponent();

            message = msg;
            manager = logManager;
            // Every text block binds to the same message, so their bindings resolve against
            // LogMessage properties.
            tbFileName.DataContext = message;
            tbLogDate.DataContext = message;
            tbOriginator.DataContext = message;
            tbSeverity.DataContext = message;
            tbCategories.DataContext = message;
            tbMessageType.DataContext = message;
            tbPID.DataContext = message;
            tbTID.DataContext = message;
            tbMessage.DataContext = message;
            applyFilter = false;
        }

        /// <summary>
        /// True only after Exclude has changed and saved at least one mask; closing with OK leaves
        /// it false.
        /// </summary>
        public bool ApplyFilter { get { return applyFilter; } }


        private void OkButtonClick(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// Copies the originator to the clipboard.
        /// </summary>
        private void OriginatorMouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Clipboard.SetText(message.Originator);
        }

        private void ExcludeClick(object sender, RoutedEventArgs e)
        {
            LogFile file = message.File;
            SimpleLogFilter filter = manager.FilterSpec.GetLogFilterT<SimpleLogFilter>(file);
            CategoryMasks masks = null;
            uint[] severities = null;
            // Binary and plain-text messages use the logging masks and severity list; every other
            // message type uses the infra ones.
            if (message.MessageType == Rendario.Infra.LogReader.MessageType.LOG_MESSAGE_TYPE_BINARY ||
                message.MessageType == Rendario.Infra.LogReader.MessageType.LOG_MESSAGE_TYPE_PLAINTEXT)
            {
                masks = filter.LoggingFilters.CategoryMasks;
                severities = LogReaderDataProvider.LoggingSeverityIDs;
            }
            else
            {
                masks = filter.InfraFilters.CategoryMasks;
                severities = LogReaderDataProvider.InfraSeverityIDs;
            }
            uint msgSeverity = message.SeverityCode;
            uint msgCategory = message.CategoryCode;
            bool modified = false;
            // Example: with a message severity of 0x6, the IDs 0x4 and 0x2 match but 0x8 does not.
            // Each matching ID whose mask still contains the category gets AdjustMask for that
            // category with false.
            foreach (uint id in severities)
            {
                // A severity ID counts when all its bits are set in the message severity; IDs
                // whose mask already lacks the category are skipped, so unchanged masks are not
                // saved.
                if ((id & msgSeverity) == id && (masks.GetMask(id) & msgCategory) != 0)
                {
                    modified = true;
                    masks.AdjustMask(id, msgCategory, false);
                }
            }
            if (modified)
            {
                // Saving only when something changed means a message whose category is already
                // excluded closes the dialog without writing the masks.
                masks.Save();
                applyFilter = true;
            }
            this.Close();
        }
    }
}
