/*
 * Edits the display filters of a set of log files in a WPF dialog, with one SimpleFileFilter built
 * per file from the FilterSpec. The constructor fills a tree whose nodes carry, in their Tag, a
 * function that shows one filter control and hides the rest. It then loads those controls from the
 * filters and writes summary text, mostly taken from the first file's filter. On OK, each file's
 * message text filter is rebuilt inside its ApplicationMsgFilter expression tree, keeping any time
 * filter on top. Originator, severity/category and process/thread updates then follow for every
 * file, and DialogResult is set to true.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

using Rendario.Infra.LogReader;
using Rendario.Infra.LogViewer.Classes;

namespace Rendario.Infra.LogViewer.Dialogs
{
    /// <summary>
    /// Interaction logic for FilterSettingDialog.xaml
    /// </summary>
    public partial class FilterSettingDialog : Window
    {
        /// <summary>
        /// Header object for severity tree nodes: ToString supplies the text the TreeView shows,
        /// and SeverityId is passed to SetSeverityView when the node is selected.
        /// </summary>
        class SeverityItem
        {
            uint severityId;
            string name;
            public SeverityItem(uint severityId, string name)
            {
                this.severityId = severityId;
                this.name = name;
            }
            public uint SeverityId
            {
                get { return severityId; }
            }
            public override string ToString()
            {
                return name;
            }
        }
        #region private members
        /// <summary>
        /// The list passed to the constructor, held by reference; InitFilters reads it once to
        /// build one filter per file.
        /// </summary>
        List<VirtualLogFile> logFiles = null;
        /// <summary>
        /// One filter per entry of logFiles, in the same order; the views edit all of them and
        /// okButtonClick writes back into each one.
        /// </summary>
        List<SimpleFileFilter> filters = null;
        /// <summary>
        /// True when any file's filter reports infra logging messages; it decides whether the infra
        /// severity nodes and the infra category control are filled and whether the infra root node
        /// is shown.
        /// </summary>
        bool hasInfraLoggingMessages = false;
        #endregion private members

        #region constructor(s)
        /// <summary>
        /// The call order matters: InitFilters sets filters and hasInfraLoggingMessages, which
        /// InitTreeView and InitFiltersViews read, and InitSummaryText reads the logging category
        /// control that InitFiltersViews has just set up.
        /// </summary>
        public FilterSettingDialog(List<Rendario.Infra.LogViewer.Classes.VirtualLogFile> fileList, FilterSpec filterSpec)
        {
            InitializeComponent();
            logFiles = fileList;
            InitFilters(filterSpec);
            InitTreeView();
            InitFiltersViews();
            InitSummaryText();

            //set initial selected node
            TreeViewItem tvi = tviLoggingRoot.Items[0] as TreeViewItem;
            // Item 0 is normally the "All" node from AddSeverities; selecting it raises
            // TreeViewSelectedItemChanged, which shows the logging category view at once.
            if (tvi != null)
            {
                tvi.IsSelected = true;
            }
            else
            {
                tviOriginators.IsSelected = true;
            }

            // Hidden keeps the node's layout space, unlike Collapsed.
            tviInfraRoot.Visibility = hasInfraLoggingMessages ? Visibility.Visible : System.Windows.Visibility.Hidden;
        }
        #endregion constructor(s)

        private void InitFilters(FilterSpec filterSpec)
        {
            // Each file's SimpleLogFilter is taken from the shared FilterSpec, keyed by its
            // LogFile. An empty fileList gives an empty list, and the First() calls in
            // InitSummaryText and InitMessageTextFilterView then throw InvalidOperationException.
            filters = logFiles.Select(item => new SimpleFileFilter(item.LogFile, filterSpec.GetLogFilterT<SimpleLogFilter>(item.LogFile))).ToList();
            hasInfraLoggingMessages = filters.Any(item => item.HasInfraLoggingMessages);
        }
        private void InitFiltersViews()
        {
            // Fills the message control first; the other controls take one sequence per file, so a
            // single view edits every file together.
            InitMessageTextFilterView();

            //initialise originator
            originatorFltCtrl.InitializeView(filters.Select(item => item.OriginatorsSets));

            //initialise process/thread
            processThreadFltCtrl.InitializeView(filters.Select(item => item.ProcessIDsSets), filters.Select(item => item.ThreadIDsSets));

            //initialise logging message Severity/category
            loggingCategoryFltCtrl.InitializeView(LogReaderDataProvider.LoggingCategoryNames);
            // Select is deferred, so each filter's LoggingCategoryMasks is read whenever the
            // control enumerates EditableMasks, not copied here.
            loggingCategoryFltCtrl.Filter.Categories.EditableMasks = filters.Select(item => item.LoggingCategoryMasks);

            //initialise infra logging message Severity/category
            if (hasInfraLoggingMessages)
            {
                // Filled only when infra messages exist, which matches the infra tree nodes that
                // InitTreeView adds under the same condition.
                infraCategoryFltCtrl.InitializeView(LogReaderDataProvider.InfraCategoryNames);
                infraCategoryFltCtrl.Filter.Categories.EditableMasks = filters.Select(item => item.InfraCategoryMasks);
            }
        }
        private void InitSummaryText()
        {
            // The message, originator, thread and process summaries describe only the first file's
            // filter; the severity summary reads the shared logging category control instead.
            SimpleFileFilter filter = filters.First();
            CreateMessageSummary(filter);
            CreateOriginatorSummary(filter);
            CreateThreadSummary(filter);
            CreateProcessSummary(filter);
            CreateSeveritySummary();
        }
        private void CreateMessageSummary(SimpleFileFilter filter)
        {
            StringBuilder sb = new StringBuilder();

            var messageFlt = filter.MessageFilter;
            if (messageFlt != null)
            {
                // Only the pattern is shown; the case and regex options of the message filter do
                // not appear in the summary.
                sb.AppendFormat("Message includes text '{0}'.", filter.MessageFilter.Pattern);
            }

            messageSumFilterTb.Text = sb.ToString();
        }
        private void CreateOriginatorSummary(SimpleFileFilter filter)
        {
            StringBuilder sb = new StringBuilder();

            var originatorsSets = filter.OriginatorsSets;
            if (originatorsSets != null)
            {
                // Item1 holds the excluded originators; tmp is used only for the count, and a null
                // set leaves the text empty.
                List<string> tmp = originatorsSets.Item1.ToList();
                if (tmp.Count > 0)
                {
                    sb.Append("Filter excludes originator(s): ");
                    // Joined by a comma with no space, for example "Filter excludes originator(s):
                    // a,b".
                    sb.Append(string.Join(",", originatorsSets.Item1.ToArray()));
                }
                else
                {
                    sb.Append("Filter originator(s) has default settings.");
                }

             }
            originatorSumFilterTb.Text = sb.ToString();

        }
        private void CreateProcessSummary(SimpleFileFilter filter)
        {
            StringBuilder sb = new StringBuilder();

            var processSets = filter.ProcessIDsSets;
            if (processSets != null)
            {
                List<uint> tmp = processSets.Item1.ToList();
                if (tmp.Count > 0)
                {
                    sb.Append("Filter excludes process(es): ");
                    // The separator is left off the entry equal to the last one, so IDs 4 and 7
                    // give "Filter excludes process(es): 4, 7".
                    uint itemLast = processSets.Item1.Last();
                    foreach (uint item in processSets.Item1)
                    {
                        if (itemLast.Equals(item))
                        {
                            sb.AppendFormat("{0}", item);
                        }
                        else
                        {
                            sb.AppendFormat("{0}, ", item);
                        }
                    }
                }
                else
                {
                    sb.Append("Filter process(es) has default settings.");
                }

            }
            processSumFilterTb.Text = sb.ToString();
        }
        private void CreateThreadSummary(SimpleFileFilter filter)
        {
            StringBuilder sb = new StringBuilder();

            var threadSets = filter.ThreadIDsSets;
            if (threadSets != null)
            {
                List<Tuple<uint, uint>> tmp = threadSets.Item1.ToList();
                if (tmp.Count > 0)
                {
                    sb.Append("Filter excludes thread(s)(ThreadID,ProcessID): ");
                    Tuple<uint, uint> itemLast = threadSets.Item1.Last();
                    foreach (var item in threadSets.Item1)
                    {
                        if (itemLast.Equals(item))
                        {
                            // Tuple.ToString writes the pair in parentheses, so (12, 3) and (15,
                            // 3) give "(12, 3), (15, 3)".
                            sb.AppendFormat("{0}", item);
                        }
                        else
                        {
                            sb.AppendFormat("{0}, ", item);
                        }
                    }
                }
                else
                {
                    sb.Append("Filter thread(s) has default settings.");
                }
            }
            threadSumFilterTb.Text = sb.ToString();
        }
        /// <summary>
        /// Goes through each logging severity by setting SeverityId on the shared Categories
        /// object, which switches BindingSource to that severity's categories. A severity is listed
        /// once, at its first unchecked category, and the break skips the rest. With Error fully
        /// checked and one Warning category cleared, the text is "Severity filter excludes some
        /// column(s): Warning". SeverityId stays on the last severity afterwards. A null State
        /// counts as not excluded.
        /// </summary>
        private void CreateSeveritySummary()
        {
            StringBuilder sb = new StringBuilder();
            sb.Append("Severity filter excludes some column(s): ");
            bool allinclude = true;
            foreach (KeyValuePair<uint, string> pair in LogReaderDataProvider.LoggingSeverityNames)
            {
                loggingCategoryFltCtrl.Filter.Categories.SeverityId = pair.Key;
                foreach (CategoriesCollection.CategoryItem item in loggingCategoryFltCtrl.Filter.Categories.BindingSource)
                {
                    if (item.State.Value == false)
                    {
                        if (allinclude)
                        {
                            sb.AppendFormat("{0}", pair.Value);
                        }
                        else
                        {
                            sb.AppendFormat(", {0}", pair.Value);
                        }
                        allinclude = false;
                        break;
                    }
                }
            }
            if (allinclude)
            {
                // With nothing excluded, the prefix built above is dropped and replaced.
                sb.Clear();
                sb.Append("Severity filter has default settings.");
            }
            severitySumFilterTb.Text = sb.ToString();
        }

        /// <summary>
        /// When every file has the same pattern, case and regex settings, the first file's
        /// expression tree is read back into the control. Its shape is [DateTimeFilter And] (Base
        /// And Message), where Message is either one MessageTextFilter or an include/exclude pair,
        /// the shapes that okButtonClick builds. Any other shape leaves the control at its
        /// defaults. Differing filters get a placeholder pattern instead, which okButtonClick
        /// checks so that it leaves per-file message filters untouched.
        /// </summary>
        private void InitMessageTextFilterView()
        {
            MessageTextFilter mtf = filters.First().MessageFilter;
            Func<MessageTextFilter, MessageTextFilter, bool> cmp = (lhs, rhs) =>
            {
                return lhs.Pattern == rhs.Pattern && lhs.CaseSensitive == rhs.CaseSensitive && lhs.UseRegex == rhs.UseRegex;
            };

            // Set before any pattern is loaded into the control.
            messageTextFltCtrl.IsAnsiPattern = true;
            if (filters.Count == 1 || filters.All(item => cmp(mtf, item.MessageFilter)) )
            {
                // The cast requires ApplicationMsgFilter to be a BinaryExpression, and the message
                // part is on its Right.
                FilterExpression rhs = ((BinaryExpression)filters[0].LogFilter.ApplicationMsgFilter).Right;
                if (((BinaryExpression)filters[0].LogFilter.ApplicationMsgFilter).Left is DateTimeFilter)
                {
                    // For Time And (Base And Msg), rhs is first (Base And Msg) and then Msg.
                    rhs = ((BinaryExpression)rhs).Right;
                }
                FilterExpression msgExpr = rhs;
                if (msgExpr is MessageTextFilter)
                {
                    // A single MessageTextFilter, either include or exclude, is handed to
                    // FiltersDataConverter to fill the control.
                    FiltersDataConverter.Load(messageTextFltCtrl.Filter, msgExpr as MessageTextFilter);
                    return;
                }
                else if (msgExpr is BinaryExpression)
                {
                    MessageTextFilter left = ((BinaryExpression)msgExpr).Left as MessageTextFilter;
                    MessageTextFilter right = ((BinaryExpression)msgExpr).Right as MessageTextFilter;
                    // An And of two MessageTextFilters is the include-plus-exclude form: left
                    // carries the include pattern and the shared options, right carries the
                    // exclude pattern.
                    if (left != null && right != null)
                    {
                        messageTextFltCtrl.Filter.CaseSensitive = left.CaseSensitive;
                        messageTextFltCtrl.Filter.UseRegex = left.UseRegex;
                        messageTextFltCtrl.Filter.IsExcludeFilter = true;
                        messageTextFltCtrl.Filter.IsIncludeFilter = true;
                        messageTextFltCtrl.Filter.Pattern = left.Pattern;
                        messageTextFltCtrl.Filter.PatternExclude = right.Pattern;
                        return;
                    }
                }
            }
            else
            {
                // This exact text is also compared, ignoring case, in okButtonClick; both places
                // must keep the same string for the skip to work.
                messageTextFltCtrl.Filter.Pattern = "(multiple message filters defined)";
                // The options shown are the first file's, although other files may differ.
                messageTextFltCtrl.Filter.UseRegex = filters.First().MessageFilter.UseRegex;
                messageTextFltCtrl.Filter.CaseSensitive = filters.First().MessageFilter.CaseSensitive;
            }
        }

        /// <summary>
        /// Each node's Tag holds the function that TreeViewSelectedItemChanged invokes. All
        /// severity nodes under one root share a function and differ only by their SeverityItem
        /// header.
        /// </summary>
        private void InitTreeView()
        {
            tviOriginators.Tag = new Func<TreeViewItem, bool>(ActivateOriginatorsView);
            tviMessageText.Tag = new Func<TreeViewItem, bool>(ActivateMessageTextView);
            tviPidTidRoot.Tag = new Func<TreeViewItem, bool>(ActivateProcessThreadView);
            AddSeverities(tviLoggingRoot, LogReaderDataProvider.LoggingSeverityNames, new Func<TreeViewItem, bool>(ActivateLoggingCategoriesView));
            if (hasInfraLoggingMessages)
            {
                AddSeverities(tviInfraRoot, LogReaderDataProvider.InfraSeverityNames, new Func<TreeViewItem, bool>(ActivateInfraCategoriesView));

            }
        }
        private void AddSeverities(TreeViewItem parent, KeyValuePair<uint, string>[] severities, Func<TreeViewItem, bool> activateViewFunc)
        {
            // add 'All' severity node
            TreeViewItem nodeAll = new TreeViewItem();
            // Id 0 stands for the "All" node and is passed to SetSeverityView like any other
            // severity id.
            nodeAll.Header = new SeverityItem(0x0, "All");
            nodeAll.Tag = activateViewFunc;
            parent.Items.Add(nodeAll);

            // Nodes follow the order of the severities array after the "All" node.
            foreach (KeyValuePair<uint, string> item in severities)
            {
                TreeViewItem tvi = new TreeViewItem();
                tvi.Header = new SeverityItem(item.Key, item.Value);
                tvi.Tag = activateViewFunc;
                parent.Items.Add(tvi);
            }
        }
        /// <summary>
        /// Each Activate method makes exactly one of the five filter controls visible and hides the
        /// other four; the caller ignores the bool result.
        /// </summary>
        private bool ActivateOriginatorsView(TreeViewItem tvi)
        {
            originatorFltCtrl.Visibility = Visibility.Visible;
            messageTextFltCtrl.Visibility = Visibility.Hidden;
            processThreadFltCtrl.Visibility = Visibility.Hidden;
            loggingCategoryFltCtrl.Visibility = Visibility.Hidden;
            infraCategoryFltCtrl.Visibility = Visibility.Hidden;
            return true;
        }
        private bool ActivateLoggingCategoriesView(TreeViewItem tvi)
        {
            // Every node that carries this function has a SeverityItem header set by
            // AddSeverities, so si holds the selected severity.
            SeverityItem si = tvi.Header as SeverityItem;
            loggingCategoryFltCtrl.SetSeverityView(si.SeverityId);
            loggingCategoryFltCtrl.Visibility = Visibility.Visible;
            originatorFltCtrl.Visibility = Visibility.Hidden;
            messageTextFltCtrl.Visibility = Visibility.Hidden;
            processThreadFltCtrl.Visibility = Visibility.Hidden;
            infraCategoryFltCtrl.Visibility = Visibility.Hidden;
            return true;
        }
        private bool ActivateInfraCategoriesView(TreeViewItem tvi)
        {
            // The same as the logging case, but for the infra category control and infra severity
            // ids.
            SeverityItem si = tvi.Header as SeverityItem;
            infraCategoryFltCtrl.SetSeverityView(si.SeverityId);
            infraCategoryFltCtrl.Visibility = Visibility.Visible;
            loggingCategoryFltCtrl.Visibility = Visibility.Hidden;
            originatorFltCtrl.Visibility = Visibility.Hidden;
            messageTextFltCtrl.Visibility = Visibility.Hidden;
            processThreadFltCtrl.Visibility = Visibility.Hidden;
            return true;
        }
        private bool ActivateMessageTextView(TreeViewItem tvi)
        {
            messageTextFltCtrl.Visibility = Visibility.Visible;
            infraCategoryFltCtrl.Visibility = Visibility.Hidden;
            loggingCategoryFltCtrl.Visibility = Visibility.Hidden;
            originatorFltCtrl.Visibility = Visibility.Hidden;
            processThreadFltCtrl.Visibility = Visibility.Hidden;
            return true;
        }
        private bool ActivateProcessThreadView(TreeViewItem tvi)
        {
            processThreadFltCtrl.Visibility = Visibility.Visible;
            messageTextFltCtrl.Visibility = Visibility.Hidden;
            infraCategoryFltCtrl.Visibility = Visibility.Hidden;
            loggingCategoryFltCtrl.Visibility = Visibility.Hidden;
            originatorFltCtrl.Visibility = Visibility.Hidden;
            return true;

        }

        /// <summary>
        /// Selecting a node runs the function stored in its Tag; a node whose Tag is not such a
        /// function, or a null selection, hides all five controls.
        /// </summary>
        private void TreeViewSelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            TreeViewItem tvi = e.NewValue as TreeViewItem;
            Func<TreeViewItem, bool> activateViewFunc;
            if (tvi != null)
            {
                activateViewFunc = tvi.Tag as Func<TreeViewItem, bool>;
                if (activateViewFunc != null)
                {
                    activateViewFunc.Invoke(tvi);
                    return;
                }
            }
            infraCategoryFltCtrl.Visibility = Visibility.Hidden;
            loggingCategoryFltCtrl.Visibility = Visibility.Hidden;
            originatorFltCtrl.Visibility = Visibility.Hidden;
            messageTextFltCtrl.Visibility = Visibility.Hidden;
            processThreadFltCtrl.Visibility = Visibility.Hidden;

        }

        private void okButtonClick(object sender, RoutedEventArgs e)
        {
            okButton.Focus(); // transfer focus on OK Button to update any bindings after Edit values
            // Validation only counts when the control holds a real pattern. With the placeholder,
            // message filters are not touched, so errors are ignored. On failure the message node
            // is selected so its control is shown, and DialogResult stays unset, keeping the
            // dialog open.
            if ((string.Compare(messageTextFltCtrl.Filter.Pattern, "(multiple message filters defined)", true) != 0)  && messageTextFltCtrl.HasValidationErrors)
            {
                // incorrect Message Filter
                messageTextFltCtrl.FocusPattern();
                tviMessageText.IsSelected = true;
                return;
            }

            //apply all filters
            bool updMessageFilter = (string.Compare(messageTextFltCtrl.Filter.Pattern, "(multiple message filters defined)", true) != 0) && !messageTextFltCtrl.HasValidationErrors;
            // These collections are read once and the same include/exclude sets go to every file,
            // so the lists cover all files together.
            var originatorExcludeCollectoion = originatorFltCtrl.Filter.Originators.UnselectedStateItems;
            var originatorIncludeCollectoion = originatorFltCtrl.Filter.Originators.SelectedStateItems;
            var processIdExcludeCollectoion = processThreadFltCtrl.Filter.ProcessIDs.UnselectedStateItems;
            var processIdIncludeCollectoion = processThreadFltCtrl.Filter.ProcessIDs.SelectedStateItems;
            var threadIdExcludeCollectoion = processThreadFltCtrl.Filter.ThreadIDs.UnselectedStateItems;
            var threadIdIncludeCollectoion = processThreadFltCtrl.Filter.ThreadIDs.SelectedStateItems;


            foreach (SimpleFileFilter item in filters)
            {
                //apply texr filter
                if (updMessageFilter)
                {
                    // A time filter from the timeline sits on the Left with the rest on its Right:
                    // the message filter is replaced within the rest, and the time filter put back
                    // on top below.
                    BinaryExpression timeExpr = ((BinaryExpression)item.LogFilter.ApplicationMsgFilter).Left is DateTimeFilter ? (BinaryExpression)item.LogFilter.ApplicationMsgFilter : null;
                    // For Time And (Base And Msg), the tree is temporarily set to (Base And Msg)
                    // so the message part can be edited.
                    if (timeExpr != null)
                        item.LogFilter.ApplicationMsgFilter = timeExpr.Right;
                    //remove existing 
                    BinaryExpression innerExpr =  ((BinaryExpression)item.LogFilter.ApplicationMsgFilter).Right as Rendario.Infra.LogReader.BinaryExpression;
                    // The old message filter is the Right operand: either one MessageTextFilter or
                    // a nested include/exclude pair.
                    MessageTextFilter mtfR = ((BinaryExpression)item.LogFilter.ApplicationMsgFilter).Right as Rendario.Infra.LogReader.MessageTextFilter;
                    if (innerExpr != null)
                    {
                        // The old message filter is dropped by keeping only the Left operand. A
                        // nested Binary on the Right is treated as an old message filter only when
                        // both its sides are MessageTextFilters, so the text and process/thread
                        // pair of a new SimpleLogFilter stays.
                        if (innerExpr.Left is MessageTextFilter && innerExpr.Right is MessageTextFilter)
                        {
                            item.LogFilter.ApplicationMsgFilter = ((BinaryExpression)item.LogFilter.ApplicationMsgFilter).Left;
                        }
                    }
                    else if (mtfR != null)
                    {
                        // A single old MessageTextFilter is dropped by keeping only the Left
                        // operand.
                        item.LogFilter.ApplicationMsgFilter = ((BinaryExpression)item.LogFilter.ApplicationMsgFilter).Left;
                    }

                    // add new
                     
                    if (messageTextFltCtrl.Filter.IsIncludeFilter && messageTextFltCtrl.Filter.IsExcludeFilter)
                    {
                        // Builds Base And (Include And Exclude), the nested form that
                        // InitMessageTextFilterView reads back into both patterns.
                        MessageTextFilter includeMTF = new MessageTextFilter(
                            messageTextFltCtrl.Filter.Pattern,
                            messageTextFltCtrl.Filter.CaseSensitive,
                            messageTextFltCtrl.Filter.UseRegex,
                            FilterType.Include
                            );
                        MessageTextFilter excludeMTF = new MessageTextFilter(
                            messageTextFltCtrl.Filter.PatternExclude,
                            messageTextFltCtrl.Filter.CaseSensitive,
                            messageTextFltCtrl.Filter.UseRegex,
                            FilterType.Exclude
                            );
                        item.LogFilter.ApplicationMsgFilter = new BinaryExpression(item.LogFilter.ApplicationMsgFilter, BinaryOperator.And,
                            new BinaryExpression(includeMTF, BinaryOperator.And, excludeMTF, FilterType.Include), FilterType.Include);

                    }
                    else if( messageTextFltCtrl.Filter.IsIncludeFilter)
                    {
                        MessageTextFilter includeMTF = new MessageTextFilter(
                            messageTextFltCtrl.Filter.Pattern,
                            messageTextFltCtrl.Filter.CaseSensitive,
                            messageTextFltCtrl.Filter.UseRegex,
                            FilterType.Include
                            );
                        // Builds Base And Include using the main pattern.
                        item.LogFilter.ApplicationMsgFilter = new BinaryExpression(item.LogFilter.ApplicationMsgFilter, BinaryOperator.And, includeMTF, FilterType.Include);
                    }
                    else
                    {
                        // Reached whenever IsIncludeFilter is false, whether or not
                        // IsExcludeFilter is set, and uses PatternExclude.
                        MessageTextFilter excludeMTF = new MessageTextFilter(
                            messageTextFltCtrl.Filter.PatternExclude,
                            messageTextFltCtrl.Filter.CaseSensitive,
                            messageTextFltCtrl.Filter.UseRegex,
                            FilterType.Exclude
                            );
                        item.LogFilter.ApplicationMsgFilter = new BinaryExpression(item.LogFilter.ApplicationMsgFilter, BinaryOperator.And, excludeMTF, FilterType.Include);

                    }
                    if (timeExpr != null)
                    {
                        // The original time node is reused and its Right replaced, giving Time And
                        // (Base And NewMsg) again.
                        timeExpr.Right = item.LogFilter.ApplicationMsgFilter;
                        item.LogFilter.ApplicationMsgFilter = timeExpr;
                    }
                }

                //apply Originator filter
                item.UpdateOriginatorsFilters(originatorIncludeCollectoion, originatorExcludeCollectoion);

                // Runs for every file, even when the message filter was skipped because of the
                // placeholder.
                item.UpdateSeverityCategoryFilter();

                // Process and thread sets go to each file together, so both parts of the pair are
                // updated in one call.
                item.UpdateProcessThreadsFilter(processIdIncludeCollectoion, processIdExcludeCollectoion, threadIdIncludeCollectoion, threadIdExcludeCollectoion);
            }
            // Setting DialogResult on a window shown with ShowDialog closes it and returns true to
            // the caller.
            this.DialogResult = true;
            e.Handled = true;
        }
    }
}
