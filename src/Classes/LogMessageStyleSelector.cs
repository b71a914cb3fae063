/*
 * Chooses a WPF style for each row of the log message list. When highlighting is on, a style from
 * the highlight filters is used, falling back to the even style; when highlighting is off, rows
 * alternate between the even and odd styles by message index.
 */
using System.Windows;
using System.Windows.Controls;
using Rendario.Infra.LogReader;

namespace Rendario.Infra.LogViewer.Classes
{
    /// <summary>
    /// Custom style selector for the log message items
    /// </summary>
    internal class LogMessageStyleSelector : StyleSelector
    {
        private HighLightFilterCollection highLightFilters;
        private Style baseStyle;
        private Style evenMessagesStyle;
        private Style oddMessagesStyle;
        private bool enableHighLightFilter;

        public LogMessageStyleSelector(HighLightFilterCollection hlFilters, Style dfltStyle, Style evenMsgStyle, Style oddMsgStyle)
        {
            this.highLightFilters = hlFilters;
            this.baseStyle = dfltStyle;
            this.evenMessagesStyle = evenMsgStyle;
            this.oddMessagesStyle = oddMsgStyle;
            this.enableHighLightFilter = true;
        }

        /// <summary>
        /// When true, rows get a highlight style or the even style, with no alternation. When
        /// false, the filters are never consulted and rows alternate by index.
        /// </summary>
        public bool EnableHighLightFilter { get => enableHighLightFilter; set => enableHighLightFilter = value; }

        /// <summary>
        /// Implements the logic that determines the style 
        /// of elements in the list of messages
        /// </summary>
        public override Style SelectStyle(object item, DependencyObject container)
        {
            // Determine if we can render this object.
            VirtualMessage message = item as VirtualMessage;

            if (this.enableHighLightFilter)
            {
                // Items that are not VirtualMessage, and a filter set with no active filters, both
                // fall through to the even style.
                if (message != null && this.highLightFilters.HasActiveFilters)
                {
                    LogMessage logMessage = message.Data;
                    Style resultStyle = this.highLightFilters.TestFilters(logMessage);
                    if (resultStyle != null)
                    {
                        return resultStyle;
                    }
                }

                return this.evenMessagesStyle;
            }
            else
            {
                int messageIndex = 0;
                if (message != null)
                {
                    messageIndex = message.Index;
                }

                // For example, Index 3 leaves remainder 1 and gets the odd style, while Index 4 or
                // a non-message item (index 0) gets the even style.
                if ((messageIndex % 2) != 0)
                {
                    return oddMessagesStyle;
                }
                else
                {
                    return evenMessagesStyle;
                }
            }
        }
    }
}
