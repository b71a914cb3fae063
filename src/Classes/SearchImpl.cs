/*
 * Searches the loaded log messages for a pattern in the columns the user picks, then moves the
 * list view's current item to the hit and scrolls it into view. The public Find stores the options
 * and sets up one filter per chosen column: message text, originator, severity or category,
 * process or thread ID, and date. The private Find then asks the find provider with each active
 * filter, starting one step past the current position, and keeps the nearest hit. If nothing is
 * found, it offers to restart from the start or the end. FindNext and FindPrev reuse the stored
 * pattern, columns and filters, so until the public Find has set a pattern they only report that
 * no search string is given. Bookmark search follows the same stepping and wrap-around, but scans
 * the view's source collection and restarts without asking.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Controls;
using Rendario.Infra.LogReader;
using Rendario.Infra.LogViewer.Interfaces;

namespace Rendario.Infra.LogViewer.Classes
{
    public class SearchImpl
    {
        private readonly MessageTextFilter filterMessage;
        private readonly OriginatorTextFilter filterOriginator;
        private readonly ProcessThreadFilter filterProcessThread;
        private readonly DateTimeFilter filterDate;
        private readonly IScrollProvider scrollProvider;
        private readonly ICollectionView messagesCollectionView;
        private readonly Func<int, ListViewItem> visualizeListViewItem;
        private readonly ILogReaderDataProvider readerDataProvider;
        private readonly IFindProvider findProvider;
        /// <summary>
        /// This filter is replaced rather than changed: the Severity and Category branches each
        /// build a new one. If both columns are chosen, the Category one is built last and is the
        /// one kept.
        /// </summary>
        private SeverityCategoryFilter filterSeverityCategory;
        /// <summary>
        /// Column names chosen for the search. This stays null until the public Find assigns it.
        /// </summary>
        private List<string> headers;
        /// <summary>
        /// Set when a search throws RegexException. It is cleared when the message or originator
        /// filter reports IsUpdated. While it is set and UseRegex is on, Find reports
        /// lastRegexErrorMsg without searching.
        /// </summary>
        private bool invalidRegex;
        private string lastRegexErrorMsg = string.Empty;

        public SearchImpl(IUiLoggerWithUserInput ownerWnd,
          IFindProvider ifindProvider,
          ILogReaderDataProvider dataProvider,
          ICollectionView messagesCollectionView,
          IScrollProvider msgView,
          Func<int, System.Windows.Controls.ListViewItem> visualizeListViewItemDlg)
        {
            this.filterMessage = new MessageTextFilter(string.Empty, false, false, FilterType.Include);
            this.filterOriginator = new OriginatorTextFilter(string.Empty, false, false, FilterType.Include);
            this.filterSeverityCategory = new SeverityCategoryFilter(new uint[0], 0, 0, FilterType.Include);
            this.filterProcessThread = new ProcessThreadFilter(FilterType.Include);
            // A Start of DateTime.MinValue keeps FindIndex from using the date filter until a
            // pattern parses as a date.
            this.filterDate = new DateTimeFilter(DateTime.MinValue, DateTime.MinValue, FilterType.Include);

            scrollProvider = msgView;
            this.messagesCollectionView = messagesCollectionView;
            this.visualizeListViewItem = visualizeListViewItemDlg;
            this.findProvider = ifindProvider;
            this.Logger = ownerWnd;
            SearchDirection = SearchDirection.Next;
            readerDataProvider = dataProvider;
        }

        public IUiLoggerWithUserInput Logger { get; private set; }

        public bool UseRegex { get; private set; }

        public bool CaseSensitive { get; private set; }

        public string Pattern { get; private set; }

        public SearchDirection SearchDirection { get; private set; }

        /// <summary>
        /// True whenever the provider reports any messages. It does not depend on a pattern having
        /// been set.
        /// </summary>
        public bool CanFind => this.findProvider.NumOfMessages != 0;

        public void FindNext()
        {
            SearchDirection = SearchDirection.Next;
            Find();
        }

        public void FindPrev()
        {
            SearchDirection = SearchDirection.Prev;
            Find();

        }

        /// <summary>
        /// hdrs must be non-null. Column names are matched exactly, with List.Contains, against
        /// "Message", "Originator", "Severity", "Category", "ProcessID", "ThreadID" and "LogDate".
        /// A chosen column updates only its own filter; filters for columns that are not chosen
        /// keep their earlier settings but are skipped by FindIndex.
        /// </summary>
        public void Find(string searchPattern, bool isCaseSensitive, bool useRegexp, SearchDirection searchDir, List<string> hdrs)
        {
            Pattern = searchPattern;
            CaseSensitive = isCaseSensitive;
            UseRegex = useRegexp;
            SearchDirection = searchDir;

            headers = hdrs;

            if (headers.Contains("Message"))
            {
                filterMessage.Pattern = Pattern;
                filterMessage.CaseSensitive = isCaseSensitive;
                filterMessage.UseRegex = useRegexp;
                // A changed pattern or option clears the stored regex error, so the next search
                // tries the new pattern instead of repeating the old message.
                if (filterMessage.IsUpdated)
                {
                    this.invalidRegex = false;
                }
            }

            if (headers.Contains("Originator"))
            {
                filterOriginator.Pattern = Pattern;
                filterOriginator.CaseSensitive = isCaseSensitive;
                filterOriginator.UseRegex = useRegexp;
                if (filterOriginator.IsUpdated)
                {
                    this.invalidRegex = false;
                }
            }

            if (headers.Contains("Severity"))
            {
                uint[] severities = null;
                if (useRegexp)
                {
                    // The keys of the severity names that match the pattern become the accepted
                    // severities. The data provider's all-categories masks are passed, so this
                    // search narrows by severity only.
                    Regex rx = new Regex(Pattern, isCaseSensitive ? RegexOptions.None : RegexOptions.IgnoreCase);
                    severities = LogReaderDataProvider.LoggingSeverityNames.Where(x => rx.IsMatch(x.Value)).Select(x => x.Key).ToArray();
                }
                else if (isCaseSensitive)
                {
                    severities = LogReaderDataProvider.LoggingSeverityNames.Where(x => x.Value.Contains(Pattern)).Select(x => x.Key).ToArray();
                }
                else
                {
                    // For a case-insensitive plain search, both the name and the pattern are
                    // lowercased before the substring test.
                    severities = LogReaderDataProvider.LoggingSeverityNames.Where(x => x.Value.ToLower().Contains(Pattern.ToLower())).Select(x => x.Key).ToArray();
                }

                this.filterSeverityCategory = new SeverityCategoryFilter(severities, LogReaderDataProvider.InfraAllCategoriesMask, LogReaderDataProvider.LoggingAllCategoriesMask, FilterType.Include);
            }

            if (headers.Contains("Category"))
            {
                uint[] categories = null;
                if (useRegexp)
                {
                    Regex rx = new Regex(Pattern, isCaseSensitive ? RegexOptions.None : RegexOptions.IgnoreCase);
                    categories = LogReaderDataProvider.LoggingCategoryNames.Where(x => rx.IsMatch(x.Value)).Select(x => x.Key).ToArray();
                }
                else if (isCaseSensitive)
                {
                    categories = LogReaderDataProvider.LoggingCategoryNames.Where(x => x.Value.Contains(Pattern)).Select(x => x.Key).ToArray();
                }
                else
                {
                    categories = LogReaderDataProvider.LoggingCategoryNames.Where(x => x.Value.ToLower().Contains(Pattern.ToLower())).Select(x => x.Key).ToArray();
                }

                // The matching category keys are ORed into one mask. For example, keys 0x2 and 0x8
                // give 0xA, and no matches give 0.
                uint mask = 0;
                foreach (uint category in categories)
                {
                    mask |= category;
                }
                // All severity IDs are kept, so this search narrows by category only.
                filterSeverityCategory = new SeverityCategoryFilter(LogReaderDataProvider.LoggingSeverityIDs, LogReaderDataProvider.LoggingAllCategoriesMask, mask, FilterType.Include);
            }

            if (headers.Contains("ProcessID"))
            {
                var dataReader = readerDataProvider.GetProvider();
                // The IDs are compared as decimal text, so the pattern "12" matches processes 12,
                // 312 and 1205. Both the process ID set and the (process, thread) pair set are
                // filled from the same matches.
                filterProcessThread.ProcessIDs = new HashSet<uint>(dataReader.AllProcessThreadIDs.Where(x => x.Item1.ToString().Contains(Pattern)).Select(x => x.Item1));
                filterProcessThread.ProcessThreadIDs = new HashSet<Tuple<uint, uint>>(dataReader.AllProcessThreadIDs.Where(x => x.Item1.ToString().Contains(Pattern)));
            }

            if (headers.Contains("ThreadID"))
            {
                var dataReader = readerDataProvider.GetProvider();
                // The match is on the thread part, but the set stores the owning process IDs.
                // Because this branch runs after the ProcessID branch, it overwrites that branch's
                // sets when both columns are chosen.
                filterProcessThread.ProcessIDs = new HashSet<uint>(dataReader.AllProcessThreadIDs.Where(x => x.Item2.ToString().Contains(Pattern)).Select(x => x.Item1));
                filterProcessThread.ProcessThreadIDs = new HashSet<Tuple<uint, uint>>(dataReader.AllProcessThreadIDs.Where(x => x.Item2.ToString().Contains(Pattern)));
            }

            if (headers.Contains("LogDate"))
            {
                // If the pattern does not parse, the date filter keeps its previous bounds, which
                // may still be DateTime.MinValue and so leave it inactive.
                if (MathUtil.ParseDate(Pattern, out var start, out var end))
                {
                    filterDate.Start = start;
                    filterDate.End = end;
                }
            }

            Find();
        }

        /// <summary>
        /// The checks run in this order: an empty pattern, a stored regex error, then an empty log.
        /// Each one reports a message and returns before any search is made.
        /// </summary>
        private void Find()
        {
            if (string.IsNullOrEmpty(Pattern))
            {
                this.Logger.ReportInfo("Search string is not specified");
                return;
            }

            if (UseRegex && this.invalidRegex)
            {
                this.Logger.ReportError(this.lastRegexErrorMsg);
                return;
            }

            int numberOfMessages = findProvider.NumOfMessages;
            if (numberOfMessages == 0)
            {
                this.Logger.ReportInfo("There are no log messages to search for");
                return;
            }

            // A CurrentPosition of -1 (no current item) counts as 0. FindIndex steps once before
            // searching, so with nothing selected a forward search begins at index 1.
            int currentPosition = this.messagesCollectionView.CurrentPosition;
            int current = currentPosition == -1 ? 0 : currentPosition;

            int idx = -1;
            try
            {
                idx = FindIndex(numberOfMessages, SearchDirection, ref current);
                if (idx < 0)
                {
                    string currentStr = this.SearchDirection == SearchDirection.Prev ? "last" : "first";
                    string prompt = $"No messages found starting from position {current}, restart search from the {currentStr} position";
                    if (!Logger.AskYesNo("No messages found", prompt))
                    {
                        return;
                    }

                    // With -1, FindIndex's step lands on index 0 for Next (since -1 < n-1). For
                    // Prev it lands on n-1, because -1 is not greater than 0.
                    current = -1;
                    idx = FindIndex(numberOfMessages, SearchDirection, ref current);
                    if (idx < 0)
                    {
                        this.Logger.ReportInfo("No messages found");
                        return;
                    }
                }
            }
            catch (RegexException ex)
            {
                this.invalidRegex = true;
                if (ex.ErrorCode == ERROR_CODE.InvalidRegex)
                {
                    this.lastRegexErrorMsg = ex.Message;
                }
                else
                {
                    this.lastRegexErrorMsg = $"Invalid regular expression pattern at position {ex.Position}.\n{ex.Message}";
                }
                this.Logger.ReportError(this.lastRegexErrorMsg);
                return;
            }

            // The current item moves first. The delegate then gets the ListViewItem for that
            // index, and scrolling happens only if it returned one.
            this.messagesCollectionView.MoveCurrentToPosition(idx);
            System.Windows.Controls.ListViewItem item = this.visualizeListViewItem(idx);
            if (item != null)
            {
                scrollProvider.ScrollSelectedMessageIntoView();
            }
        }

        /// <summary>
        /// This works like Find but needs no pattern. On a miss it wraps around once without asking
        /// before it reports that no bookmark was found.
        /// </summary>
        public void FindBookmark(SearchDirection searchDir)
        {
            int numberOfMessages = findProvider.NumOfMessages;
            if (numberOfMessages == 0)
            {
                this.Logger.ReportInfo("There are no bookmark to search for");
                return;
            }

            int currentPosition = this.messagesCollectionView.CurrentPosition;
            int current = currentPosition == -1 ? 0 : currentPosition;

            int idx = -1;
            try
            {
                idx = FindBookmarkIndex(numberOfMessages, searchDir, ref current);
                if (idx < 0)
                {
                    current = -1;
                    idx = FindBookmarkIndex(numberOfMessages, searchDir, ref current);
                    if (idx < 0)
                    {
                        this.Logger.ReportInfo("No bookmark found");
                        return;
                    }
                }
            }
            catch (RegexException ex)
            {
                this.invalidRegex = true;
                if (ex.ErrorCode == ERROR_CODE.InvalidRegex)
                {
                    this.lastRegexErrorMsg = ex.Message;
                }
                else
                {
                    this.lastRegexErrorMsg = $"Invalid regular expression pattern at position {ex.Position}.\n{ex.Message}";
                }
                this.Logger.ReportError(this.lastRegexErrorMsg);
                return;
            }

            this.messagesCollectionView.MoveCurrentToPosition(idx);
            System.Windows.Controls.ListViewItem item = this.visualizeListViewItem(idx);
            if (item != null)
            {
                scrollProvider.ScrollSelectedMessageIntoView();
            }

        }

        /// <summary>
        /// current is stepped the same way as in FindIndex, wrapping at both ends. For example,
        /// with 10 messages and current 9, Next gives 0. Matching uses VirtualMessage.Index rather
        /// than the item's position in the source collection. Prev takes the last bookmarked item
        /// with Index &lt;= cur, and Next takes the first one with Index &gt;= cur.
        /// </summary>
        private int FindBookmarkIndex(int numberOfMessages, SearchDirection searchDir, ref int current)
        {
            if (searchDir == SearchDirection.Prev)
            {
                current = current > 0 ? current - 1 : (numberOfMessages - 1);
            }
            else
            {
                current = current < (numberOfMessages - 1) ? current + 1 : 0;
            }

            VirtualMessage message = null;
            int cur = current;
            // This scans SourceCollection rather than the view itself, and it is enumerated in
            // source order.
            var items = this.messagesCollectionView.SourceCollection.Cast<VirtualMessage>();
            if (searchDir == SearchDirection.Prev)
            {
                message = items.LastOrDefault(vm => vm.Index <= cur && vm.IsBookmarked);
            }
            else
            {
                message = items.FirstOrDefault(vm => vm.Index >= cur && vm.IsBookmarked);
            }

            if (message != null)
            {
                return message.Index;
            }

            return -1;
        }

        /// <summary>
        /// Each active filter is queried from the stepped position, and a filter counts as active
        /// only when its column is chosen and it holds criteria. The misses, returned as -1, are
        /// dropped. Next returns the smallest remaining index and Prev the largest. For example,
        /// hits of 42, -1 and 17 give 17 for Next and 42 for Prev. With no active filters or no
        /// hits, the result is -1.
        /// </summary>
        private int FindIndex(int numberOfMessages, SearchDirection searchDir, ref int current)
        {
            if (searchDir == SearchDirection.Prev)
            {
                current = current > 0 ? current - 1 : (numberOfMessages - 1);
            }
            else
            {
                current = current < (numberOfMessages - 1) ? current + 1 : 0;
            }

            List<int> indices = new List<int>();

            if (headers.Contains("Message"))
                indices.Add(this.findProvider.Find(current, searchDir, this.filterMessage));

            if (headers.Contains("Originator"))
                indices.Add(this.findProvider.Find(current, searchDir, this.filterOriginator));

            if (this.filterSeverityCategory.AllSeveritiesMask != uint.MaxValue && (headers.Contains("Severity") || headers.Contains("Category")))
            {
                indices.Add(this.findProvider.Find(current, searchDir, this.filterSeverityCategory));
            }

            if (filterProcessThread.ProcessIDs.Count > 0 && (headers.Contains("ProcessID") || headers.Contains("ThreadID")))
            {
                indices.Add(this.findProvider.Find(current, searchDir, this.filterProcessThread));
            }

            if (filterDate.Start != DateTime.MinValue && headers.Contains("LogDate"))
            {
                indices.Add(this.findProvider.Find(current, searchDir, this.filterDate));
            }

            // Every -1 miss is removed, because a -1 would otherwise win Min for Next.
            while (indices.Contains(-1))
            {
                indices.Remove(-1);
            }

            if (indices.Count == 0)
            {
                return -1;
            }

            return searchDir == SearchDirection.Prev ? indices.Max() : indices.Min();
        }
    }
}
