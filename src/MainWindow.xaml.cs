/*
 * Runs a WPF log viewer's main window. The constructor builds a view model from the settings,
 * wires change events and builds the message grid columns from a persisted header list. It also
 * registers key gestures and command bindings. Refresh notifications from the view model's updater
 * arrive as events and are posted to the dispatcher, which resizes the virtual message list,
 * restores selection, scroll and focus, and refreshes the timeline and file list. Find-text
 * highlighting walks realized rows in the visual tree, tracks per-cell state in a locked
 * dictionary and is debounced by a 30 ms timer. Timeline slider moves select the message nearest
 * in time, and closing saves column widths, highlight filters and settings.
 */
using Rendario.Infra.LogReader;
using Rendario.Infra.LogViewer.Classes;
using Rendario.Infra.LogViewer.Controls.Timeline;
using Rendario.Infra.LogViewer.Dialogs;
using Rendario.Infra.LogViewer.Interfaces;
using System;
using System.Linq;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using RefreshEventArgs = Rendario.Infra.LogViewer.Classes.RefreshEventArgs;

namespace Rendario.Infra.LogViewer
{
    public partial class MainWindow : Window, ICurrentIndexProvider, IScrollProvider, IFocusProvider
    {

        /// <summary>
        /// States for upToDateItems entries, keyed per grid cell. "Used" means the current
        /// highlight pass touched the cell. "Unused" means the cell was demoted at the start of a
        /// pass. "Highlighted" or "Normal" records whether the last touch was a highlight or a
        /// clear. Entries still Unused at the next sweep are dropped.
        /// </summary>
        private const int UsedHighlighted = 1;
        private const int UsedNormal = 3;
        private const int UnusedHighlighted = 2;
        private const int UnusedNormal = 4;

        /// <summary>
        /// Guards upToDateItems. It is needed because delayHighlightTimer is a System.Timers.Timer,
        /// whose Elapsed handler runs on a thread-pool thread and changes the dictionary while
        /// dispatcher code reads and writes it.
        /// </summary>
        private object lock_upToDateItems = new object();

        /// <summary>
        /// Created once in the constructor. Its columns are cleared and rebuilt by
        /// SetListViewHeader every time column visibility, order or defaults change.
        /// </summary>
        private readonly GridView messagesGridView;
        /// <summary>
        /// Captured right after InitializeComponent so the XAML cursor can be restored after a
        /// refresh shows the wait cursor.
        /// </summary>
        private readonly Cursor defaultCursor;

        /// <summary>
        /// Column definitions for the message grid, in display order and including hidden columns.
        /// The widths are copied back from the grid before saving or editing, and the list is
        /// written to settings on close.
        /// </summary>
        private LogHeaderList logHeaders;
        private HighLightFilterCollection highLightFilters;
        private LogMessageStyleSelector logMessageStyleSelector;
        private FindDialog findDlg;

        /// <summary>
        /// Default view over the message list. Its CurrentPosition serves throughout as the
        /// selected row index, and moving it moves the ListView selection.
        /// </summary>
        private ICollectionView messagesCollectionView;
        /// <summary>
        /// Header and adorner of the file list column sorted last, so the next click can remove the
        /// old arrow and toggle the direction.
        /// </summary>
        private GridViewColumnHeader curSortCol;
        private SortAdorner curAdorner;

        /// <summary>
        /// Current timeline time, used by TimefilterUpdated to find the nearest message.
        /// </summary>
        private DateTime currentSlider;
        /// <summary>
        /// Last time-filter range applied through the view model. tm_TimeChanged compares against
        /// it to skip a duplicate filter, and DeleteFilters passes it on.
        /// </summary>
        private DateTime beginning;
        private DateTime end;
        /// <summary>
        /// Found in WindowLoaded and null before then. Its VerticalOffset and ViewportHeight are
        /// read as row counts, that is the index of the top visible row and the number of visible
        /// rows.
        /// </summary>
        private VirtualizingStackPanel virtualPanel;

        /// <summary>
        /// Caches the original Text binding of a cell per column index. Setting it back onto a
        /// TextBlock throws away the highlight inlines and shows the bound text again. A Binding
        /// without an explicit source resolves against each TextBlock's own DataContext, so one
        /// cached binding serves every row. The field is static and is reassigned by each
        /// constructor.
        /// </summary>
        private static Dictionary<int, Binding> textBindingLst;

        /// <summary>
        /// Key is the message's IndexEx, a dot and the cell's child index, for example "250.3". The
        /// value is one of the four state constants above.
        /// </summary>
        private readonly Dictionary<string, int> upToDateItems;
        /// <summary>
        /// Debounce timer for find highlighting. HighLight restarts it, and the tick stops it, so
        /// it fires once after calls settle.
        /// </summary>
        private readonly System.Timers.Timer delayHighlightTimer;

        private readonly MainWindowViewModel vm;

        /// <summary>
        /// Order matters here. Named elements exist only after InitializeComponent. The view model
        /// must exist before InitializeLogMessagesView reads its settings and list.
        /// messagesGridView must be created before that call, because SetListViewHeader fills it.
        /// </summary>
        public MainWindow(LogViewerSettings inSettings, string[] inputargs)
        {
            InitializeComponent();

            defaultCursor = Cursor;

            vm = new MainWindowViewModel(
                new DefaultLogger(this),
                this,
                this.tmTimeLine,
                inputargs,
                inSettings);

            // Settings changes switch highlight filtering and topmost on or off and refresh the
            // At/Last tooltips. Message-list changes update the total count text.
            vm.LogViewerSettings.PropertyChanged += LogViewerSettingsChanged;
            vm.LogManager.MessageList.PropertyChanged += MessageListPropertyChanged;

            messagesGridView = new GridView() { AllowsColumnReorder = false };
            InitializeLogMessagesView();
            this.logMessagesView.PreviewKeyDown += LogMessagesViewPreviewKeyDown;
            this.logFilesView.ItemsSource = vm.LogManager.LogFileList;
            this.tmTimeLine.Manager = vm.LogManager;
            SetInputGestures();
            upToDateItems = new Dictionary<string, int>();
            textBindingLst = new Dictionary<int, Binding>();
            // A 30 ms interval: each HighLight call stops and restarts the timer, so a burst of
            // calls yields one highlight pass 30 ms after the last one.
            delayHighlightTimer = new System.Timers.Timer() { Interval = 30 };
            delayHighlightTimer.Elapsed += delayHighlightTimer_Tick;
            // The zoom slider stays disabled until the timeline first reports a time window in
            // tm_TimeChanged. slZoom_ValueChanged ignores binding-driven changes until then.
            this.slZoom.IsEnabled = false;
        }

        /// <summary>
        /// Runs on Loaded because the VirtualizingStackPanel exists only once the ListView template
        /// is applied. The updater events are subscribed before the first RunRefresh so that
        /// refresh's results reach the handlers below.
        /// </summary>
        private void WindowLoaded()
        {
            SetupUiBinding();
            EnableHightlightFilter();
            virtualPanel = VisualHelper.GetVisualChild<VirtualizingStackPanel>(this.logMessagesView);
            tbTotalMessageTextBlock.Text = "0";
            tbSelectedLineTextBlock.Text = "0";

            // Hands the view model this window as index and scroll provider, the default view of
            // the message list, and VisualizeListViewItem so it can realize rows on demand.
            vm.OnLoad(this, this,
                CollectionViewSource.GetDefaultView(this.logMessagesView.ItemsSource),
                this.VisualizeListViewItem);

            vm.UiUpdater.RefreshListEvent += UIUpdater_RefreshListEvent;
            vm.UiUpdater.RefreshTimelineEvent += UIUpdater_RefreshTimelineEvent;
            vm.UiUpdater.RefreshManagerEvent += UIUpdater_RefreshManagerEvent;
            vm.UiUpdater.BeginRefreshEvent += UIUpdater_BeginRefreshEvent;
            vm.UiUpdater.EndRefreshEvent += UIUpdater_EndRefreshEvent;
            vm.UiUpdater.RunRefresh(false, false, true);
        }

        /// <summary>
        /// The updater's begin/end events bracket a refresh with a wait cursor. Both are posted
        /// with BeginInvoke so the cursor is changed only on the dispatcher thread.
        /// </summary>
        private void UIUpdater_EndRefreshEvent(object sender, EventArgs e)
        {
            this.Dispatcher.BeginInvoke((Action)(() =>
            {
                this.Cursor = defaultCursor;
            }));
        }

        private void UIUpdater_BeginRefreshEvent(object sender, EventArgs e)
        {
            this.Dispatcher.BeginInvoke((Action)(() =>
            {
                this.Cursor = Cursors.Wait;
            }));
        }

        /// <summary>
        /// Posted to the dispatcher. It lets every file entry notify its bindings and, when new
        /// lines arrived, recomputes message times and refreshes each file's usage. An
        /// InvalidOperationException during this is logged through the view model's logger instead
        /// of escaping the dispatcher callback.
        /// </summary>
        private void UIUpdater_RefreshManagerEvent(RefreshEventArgs args)
        {
            this.Dispatcher.BeginInvoke((Action)(() =>
            {
                try
                {
                    foreach (VirtualLogFile virtualLogFile in vm.LogManager.LogFileList)
                    {
                        virtualLogFile.NotifyChanged();
                    }

                    if (args.NewItemsAdded)
                    {
                        vm.LogManager.GetMessageTimes(false);
                        foreach (VirtualLogFile virtualLogFile in vm.LogManager.LogFileList)
                        {
                            virtualLogFile.Usage = Helpers.GetLogFileUsage(virtualLogFile.LogFile.FileName);
                        }
                    }
                }
                catch (InvalidOperationException exception)
                {
                    vm.Logger.ReportError("UIUpdater thrown exception in Update: {0} StackTrace: {1}", exception.Message, exception.StackTrace);
                }
            }));

        }

        private void UIUpdater_RefreshTimelineEvent(RefreshEventArgs args)
        {
            this.Dispatcher.BeginInvoke((Action)(UpdateTimeline));
        }

        private void UIUpdater_RefreshListEvent(RefreshEventArgs args)
        {
            // The args are passed through BeginInvoke so UpdateMessagesList sees the snapshot
            // taken by the updater.
            this.Dispatcher.BeginInvoke(new Action<RefreshEventArgs>(UpdateMessagesList), args);
        }

        /// <summary>
        /// Keeps keyboard navigation working on a virtualized list. When the key comes from a
        /// realized row holding a VirtualMessage, the list is empty or the key is not a navigation
        /// key (Prior and Next are Page Up and Page Down), normal handling goes on and the row only
        /// becomes the list's logical focus. Otherwise the current row is realized and focused, and
        /// the key is replayed to it so the ListView navigates from there.
        /// </summary>
        private void LogMessagesViewPreviewKeyDown(object sender, KeyEventArgs e)
        {
            int count = vm.LogManager.MessageList.Count;
            ListViewItem item = e.OriginalSource as ListViewItem;
            if ((item != null && item.Content is VirtualMessage) || count == 0 || !(e.Key == Key.Left || e.Key == Key.Right || e.Key == Key.Up || e.Key == Key.Down || e.Key == Key.Home || e.Key == Key.End || e.Key == Key.Prior || e.Key == Key.Next))
            {
                if (item != null)
                {
                    FocusManager.SetFocusedElement(this.logMessagesView, item);
                }
                return;
            }
            int selectedIndex = messagesCollectionView.CurrentPosition;
            // No valid current row, so fall back to the top visible row. Example: offset 120 gives
            // row 120.
            if (selectedIndex < 0 || selectedIndex >= count)
            {
                selectedIndex = Convert.ToInt32(virtualPanel.VerticalOffset);
            }
            item = VisualizeListViewItem(selectedIndex);
            // The container could not be realized, so the key is swallowed rather than handled by
            // the ListView itself.
            if (item == null)
            {
                e.Handled = true;
                return;
            }
            e.Handled = true;
            item.Focus();
            // A fresh KeyDown with timestamp 0, sourced at the focused row's presentation source.
            // Sending it through InputManager routes it as if typed on that row.
            var newEventArgs = new KeyEventArgs(e.KeyboardDevice, PresentationSource.FromVisual(item), 0, e.Key)
            {
                RoutedEvent = Keyboard.KeyDownEvent
            };
            InputManager.Current.ProcessInput(newEventArgs);
        }

        /// <summary>
        /// Reports the view's position for the view model. It returns Empty when no files and no
        /// messages exist. Otherwise it returns the current row, the top visible row and the
        /// visible row count. Example: offset 100 and viewport 30 describe rows 100 through 129.
        /// </summary>
        public CurrentIndexEventArgs GetCurrentIndex()
        {
            if (vm.LogManager.LogFileList.Count == 0 && vm.LogManager.MessageList.Count == 0)
            {
                return CurrentIndexEventArgs.Empty;
            }

            int currentIndex = messagesCollectionView.CurrentPosition;
            int topIndex = Convert.ToInt32(virtualPanel.VerticalOffset);

            int viewportHeight = Convert.ToInt32(virtualPanel.ViewportHeight);
            return new CurrentIndexEventArgs(currentIndex, topIndex, viewportHeight);
        }

        /// <summary>
        /// Applies one refresh snapshot. It first sets the virtual list length and reselects the
        /// message nearest the timeline time without scrolling. Then it either auto-scrolls to the
        /// last row or replays the updater's current and top indexes. Finally it refreshes items
        /// and restores focus. When nothing changed and no auto-scroll is due, it returns before
        /// the costly Items.Refresh.
        /// </summary>
        private void UpdateMessagesList(RefreshEventArgs e)
        {
            vm.LogManager.MessageList.SetCount(e.NumOfMessages);
            TimefilterUpdated(false, vm.LogManager);

            // Captured before the list changes so focus can afterwards go back to the same place:
            // real keyboard focus if the list had it, otherwise only logical focus.
            bool hasKeyboardFocus = this.logMessagesView.IsKeyboardFocusWithin; ;

            if (e.SetDefaultCursor)
            {
                this.Cursor = this.defaultCursor;
            }

            this.tmTimeLine.SourceFiles = this.vm.LogManager.LogFileList;

            // Auto-scroll moves to the last message. Example: NumOfMessages 500 selects index 499
            // and applies the updater's NewTopIndex. Only a forced scroll also pulls keyboard
            // focus into the list.
            if (e.ForceAutoScroll || (e.NewItemsAdded && vm.LogViewerSettings.IsAutoScrollEnabled))
            {
                int currentIndex = e.NumOfMessages - 1;
                if (currentIndex >= 0)
                {
                    messagesCollectionView.MoveCurrentToPosition(currentIndex);
                    virtualPanel.SetVerticalOffset(e.NewTopIndex);
                }
                if (e.ForceAutoScroll)
                {
                    this.logMessagesView.Focus();
                }
            }
            else if (e.HasChanges)
            {
                // The updater's top index is applied only if the user has not scrolled since the
                // snapshot (OldTopIndex still equals the offset), so a refresh never overrides a
                // manual scroll.
                int topIndex = Convert.ToInt32(virtualPanel.VerticalOffset);
                bool topIndexUnchanged = e.OldTopIndex == topIndex;

                if (e.NewCurrentIndex >= 0 && e.CurrentIndexChanged)
                {
                    messagesCollectionView.MoveCurrentToPosition(e.NewCurrentIndex);
                }

                if (topIndexUnchanged && e.NewTopIndex >= 0 && e.TopIndexChanged)
                {
                    virtualPanel.SetVerticalOffset(e.NewTopIndex);
                }
            }
            else
                return;
            logMessagesView.Items.Refresh();
            Helpers.ScrollIntoView(logMessagesView, logMessagesView.SelectedIndex);

            // Set desired focus at the end if not already set by the above
            int selectedIndex = messagesCollectionView.CurrentPosition;
            // Containers exist only for realized rows. If the current row is off screen this
            // returns null and focus is left alone.
            UIElement element = this.logMessagesView.ItemContainerGenerator.ContainerFromIndex(selectedIndex) as UIElement;
            if (element != null)
            {
                if (hasKeyboardFocus)
                {
                    element.Focus();
                }
                else
                {
                    // Sets the list's focus scope without taking keyboard focus from another
                    // control, such as the Find dialog.
                    FocusManager.SetFocusedElement(this.logMessagesView, element);
                }
            }


            // Keeps the "all files" checkbox in step: checked when at least one file is checked.
            SetCxChecked(vm.LogManager.LogFileList.Any(x => x.IsChecked));
        }

        /// <summary>
        /// Returns the container for a row, scrolling as little as possible so the row becomes
        /// visible. A row already on screen is returned at once. Otherwise the offset moves so the
        /// row is the last visible line (when below) or the first (when above). UpdateLayout then
        /// makes the generator realize it. The result can still be null.
        /// </summary>
        public ListViewItem VisualizeListViewItem(int selectedIndex)
        {
            ListViewItem item = this.logMessagesView.ItemContainerGenerator.ContainerFromIndex(selectedIndex) as ListViewItem;

            int topIndex = Convert.ToInt32(virtualPanel.VerticalOffset);
            int viewportHeight = Convert.ToInt32(virtualPanel.ViewportHeight);

            // Example: top 100 and viewport 30 accept rows 100 through 130 as on screen.
            bool withinScreen = !(selectedIndex < topIndex || selectedIndex > (topIndex + viewportHeight));

            if (item != null && withinScreen)
            {
                return item;
            }
  
            int newOffset = topIndex;

            // Example: top 100, viewport 30, selected 140. Then 141 > 130, so the offset becomes
            // 111 and rows 111 through 140 show, with 140 at the bottom. Max(0, ...) keeps the
            // offset non-negative near the start.
            if ((selectedIndex + 1) > (topIndex + viewportHeight))
            {
                //switched off btm is too big..add enough lines so last line is selected line
                newOffset = Math.Max(0, (selectedIndex + 1) - viewportHeight);
            }

            // Example: selected 90 with top 100 moves the offset to 90, so row 90 becomes the top
            // line.
            if (selectedIndex < topIndex)
            {
                newOffset = selectedIndex;
            }

            if (topIndex != newOffset)
            {
                virtualPanel.SetVerticalOffset(newOffset);
            }

            // Forces measure and arrange now, so ContainerFromIndex below can see the newly
            // scrolled-in rows.
            this.logMessagesView.UpdateLayout();
            item = this.logMessagesView.ItemContainerGenerator.ContainerFromIndex(selectedIndex) as ListViewItem;

            return item;
        }

        /// <summary>
        /// Does nothing until the style selector exists, since it is created during construction.
        /// Items.Refresh makes the selector pick row styles again under the new setting.
        /// </summary>
        private void EnableHightlightFilter()
        {
            if (this.logMessageStyleSelector == null)
            {
                return;
            }

            this.logMessageStyleSelector.EnableHighLightFilter = vm.LogViewerSettings.EnableHighLightFilters;
            logMessagesView.Focus();
            logMessagesView.Items.Refresh();
        }

        /// <summary>
        /// Sorts the file list by the clicked column's binding path. Template columns without a
        /// DisplayMemberBinding are ignored. The first click on a column sorts descending; clicking
        /// the same descending column again switches to ascending; any other case goes back to
        /// descending. Example: A, A, A gives Desc, Asc, Desc.
        /// </summary>
        private void SortClick(object sender, RoutedEventArgs e)
        {
            GridViewColumnHeader headerClicked = sender as GridViewColumnHeader;
            if (headerClicked == null) return;
            if (headerClicked.Column.DisplayMemberBinding == null) return;

            string fieldName = ((Binding)headerClicked.Column.DisplayMemberBinding).Path.Path;

            if (curSortCol != null)
            {
                // The old arrow is removed from the previous header's adorner layer before a new
                // one is added, so only one header shows a sort arrow.
                AdornerLayer.GetAdornerLayer(curSortCol).Remove(curAdorner);
                logFilesView.Items.SortDescriptions.Clear();
            }

            ListSortDirection newDir = ListSortDirection.Descending;
            if (curSortCol == headerClicked && curAdorner.Direction == newDir)
                newDir = ListSortDirection.Ascending;

            curSortCol = headerClicked;
            curAdorner = new SortAdorner(curSortCol, newDir);
            AdornerLayer.GetAdornerLayer(curSortCol).Add(curAdorner);
            logFilesView.Items.SortDescriptions.Clear();
            logFilesView.Items.SortDescriptions.Add(new SortDescription(fieldName, newDir));
        }

        /// <summary>
        /// XAML Loaded handler; it defers to the parameterless WindowLoaded.
        /// </summary>
        private void WindowLoaded(object sender, RoutedEventArgs e)
        {
            WindowLoaded();
        }

        /// <summary>
        /// Applies the two settings with direct UI effects, then on any settings change rebuilds
        /// the tooltips of the At and Last buttons from the current date, time and offset settings.
        /// Without a selected date it stops after the switch.
        /// </summary>
        private void LogViewerSettingsChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "EnableHighLightFilters":
                    EnableHightlightFilter(); break;
                case "AlwaysOnTop":
                    Topmost = vm.LogViewerSettings.AlwaysOnTop; break;
            }

            if (dpDate.SelectedDate == null)
                return;

            // If the time text does not parse, pt is zero and date is midnight. The tooltip below
            // is then left unchanged because timeIsValid is false.
            var timeIsValid = TimeSpan.TryParse(tbTime.Text, out TimeSpan pt);
            var date = dpDate.SelectedDate.Value.Add(pt);
            var offsetBackwardValue = vm.LogViewerSettings.OffsetBackwardValue;
            var offsetBackward = Helpers.ParseDateTimeOffset(offsetBackwardValue.ToString(), vm.LogViewerSettings.OffsetBackward);
            var offsetForwardValue = vm.LogViewerSettings.OffsetForwardValue;
            var offsetForward = Helpers.ParseDateTimeOffset(offsetForwardValue.ToString(), vm.LogViewerSettings.OffsetForward);
            // The bounds checks keep date - offsetBackward and date + offsetForward inside
            // DateTime's range, since going past MinValue or MaxValue throws. Example: a one-hour
            // backward offset needs date > MinValue + 1h.
            if (timeIsValid && (date > DateTime.MinValue + offsetBackward) && (date < DateTime.MaxValue - offsetForward))
            {
                btTimelineAt.ToolTip = "Sets time filter from " + (date - offsetBackward) + " to " + (date + offsetForward);
            }
            var lastPeriod = Helpers.ParseDateTimeOffset(vm.LogViewerSettings.LastPeriodValue.ToString(), vm.LogViewerSettings.LastPeriod);
            // Same overflow guard for the Last range: LastFileEnd minus the period must not fall
            // below DateTime.MinValue.
            if (tmTimeLine.Dates.LastFileEnd > DateTime.MinValue + lastPeriod)
            {
                btTimelineLast.ToolTip = "Sets time filter from " + (tmTimeLine.Dates.LastFileEnd - lastPeriod) + " to the end \n" +
                    "(from " + vm.LogViewerSettings.LastPeriodValue + " " + vm.LogViewerSettings.LastPeriod + " before " + tmTimeLine.Dates.LastFileEnd + ")";
            }
        }

        /// <summary>
        /// Order matters. Highlight filters must exist before the style selector, which takes them.
        /// ItemsSource must be set before its default view is taken. Headers must be loaded before
        /// the columns are built. ColumnsCollectionChanged is subscribed only after the initial
        /// build.
        /// </summary>
        private void InitializeLogMessagesView()
        {
            var logMessagesBaseStyle = TryFindResource("LogMessagesBaseStyle") as Style;
            InitHighLightFilters(logMessagesBaseStyle);
            CreateLogMessageStyleSelector(logMessagesBaseStyle);
            
            Topmost = vm.LogViewerSettings.AlwaysOnTop;

            logMessagesView.ItemsSource = vm.LogManager.MessageList;
            logMessagesView.ItemContainerStyleSelector = logMessageStyleSelector;
            messagesCollectionView = CollectionViewSource.GetDefaultView(logMessagesView.ItemsSource);

            // The row area gets no context menu. Header menus come from
            // GridView.ColumnHeaderContextMenu, and ContextMenuOpening is used only to capture
            // column widths.
            logMessagesView.ContextMenu = null;
            logMessagesView.ContextMenuOpening += ListViewLogMessageContextMenuOpening;

            LoadInitialLogHeader();
            SetListViewHeader();
            messagesGridView.Columns.CollectionChanged += ColumnsCollectionChanged;
        }

        /// <summary>
        /// Both resources must resolve to a Style. A missing one gives null here, and setting
        /// BasedOn on it would fail. Even and odd row styles inherit the base style, so shared
        /// setters stay in one place.
        /// </summary>
        private void CreateLogMessageStyleSelector(Style logMessagesBaseStyle)
        {
            var evenLogMessagesStyle = TryFindResource("EvenLogMessagesStyle") as Style;
            evenLogMessagesStyle.BasedOn = logMessagesBaseStyle;

            var oddLogMessagesStyle = TryFindResource("OddLogMessagesStyle") as Style;
            oddLogMessagesStyle.BasedOn = logMessagesBaseStyle;

            logMessageStyleSelector = new LogMessageStyleSelector(highLightFilters, logMessagesBaseStyle, evenLogMessagesStyle, oddLogMessagesStyle);
        }

        /// <summary>
        /// Loads highlight filters from the settings JSON. Whatever happens, the finally block
        /// leaves a usable collection: an empty setting, a null deserialization or an exception
        /// (which also shows a warning box) all end with an empty collection built on the base
        /// style.
        /// </summary>
        private void InitHighLightFilters(Style baseStyle)
        {
            try
            {
                highLightFilters = null;
                string hl = vm.LogViewerSettings.HighLightFilters;
                if (!string.IsNullOrEmpty(hl))
                {
                    var llst = HighLightFilterCollection.Deserialize(hl);
                    highLightFilters = llst == null
                    ? new HighLightFilterCollection(baseStyle)
                    : new HighLightFilterCollection(llst, baseStyle);
                }
            }
            catch
            {
                MessageBox.Show(this, "Failed to load Highlight filters from configuration", "Warning!", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
            finally
            {
                if (highLightFilters == null)
                    highLightFilters = new HighLightFilterCollection(baseStyle);
            }
        }

        /// <summary>
        /// Reads the saved column layout. An exception from the settings getter is ignored, and a
        /// null or empty list is replaced by the default column set, so logHeaders is never empty
        /// afterwards.
        /// </summary>
        private void LoadInitialLogHeader()
        {
            try
            {
                logHeaders = null;
                logHeaders = vm.LogViewerSettings.LogMessagesHeader;
            }
            catch
            {

            }
            finally
            {
                if (logHeaders == null || logHeaders.Count == 0)
                {
                    logHeaders = new LogHeaderList();
                    logHeaders.SetDefaultColumnHeader();
                }
            }
        }

        private void ColumnsCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == System.Collections.Specialized.NotifyCollectionChangedAction.Move)
            {
                //Build the settingsheader based on actual GridView
                UpdateLogHeaderWidth();
                // Widths are read from the grid first, then the header entry is moved from the old
                // to the new column index, so the saved order follows the drag.
                logHeaders.Move(e.OldStartingIndex, e.NewStartingIndex);
            }
        }

        /// <summary>
        /// Rebuilds every grid column from the visible headers in list order. The column Header is
        /// the LogHeader object itself, and UpdateLogHeaderWidth and HighlightText later read it
        /// back from there. The header context menu is rebuilt too, so its checkmarks match
        /// IsVisible.
        /// </summary>
        public void SetListViewHeader()
        {
            var columnHeaderTemplate = TryFindResource("GridViewColumnHeaderTemplate") as DataTemplate;

            if (messagesGridView.Columns.Count != 0)
            {
                messagesGridView.Columns.Clear();
            }

            foreach (LogHeader logHeader in (from logHeader in logHeaders where logHeader.IsVisible select logHeader))
            {
                var column = new GridViewColumn
                {
                    Header = logHeader,
                    Width = logHeader.Width
                };

                switch(logHeader.ColumnType)
                {
                    case LogHeaderColumnType.Bookmark:
                        column.CellTemplate = CreateBookmarkTemplate();
                        break;
                    case LogHeaderColumnType.SeverityIcon:
                        // The severity icon column has no header object and a fixed 32-pixel
                        // width. UpdateLogHeaderWidth skips it, and highlighting finds no
                        // LogHeader there and treats it as not searchable.
                        column.Header = null;
                        column.Width = 32;
                        column.CellTemplate = CreateSeverityIconTemplate();
                        break;
                    default:
                        {
                            // The column built above is replaced here. Text columns bind to
                            // "Data." plus the name on the message's data, except IndexEx, which
                            // binds directly to the VirtualMessage. Example: BindName "LogDate"
                            // becomes path "Data.LogDate".
                            var displayMemberBinding = new Binding((logHeader.ColumnType == LogHeaderColumnType.IndexEx) ? logHeader.BindName : "Data." + logHeader.BindName)
                            {
                                Mode = BindingMode.OneWay
                            };

                            column = new GridViewColumn
                            {
                                Header = logHeader,
                                Width = logHeader.Width,
                                DisplayMemberBinding = displayMemberBinding
                            };
                        }
                        break;
                }

                messagesGridView.Columns.Add(column);
            }

            messagesGridView.ColumnHeaderTemplate = columnHeaderTemplate;
            messagesGridView.ColumnHeaderContextMenu = SetHeaderContextMenu();
            logMessagesView.View = messagesGridView;
        }

        /// <summary>
        /// Template lookups return null when the resource is missing, which leaves the cell
        /// template unset.
        /// </summary>
        private DataTemplate CreateSeverityIconTemplate()
        {
            return TryFindResource("SeverityImageTemplate") as DataTemplate;
        }
        
        private DataTemplate CreateBookmarkTemplate()
        {
            return TryFindResource("BookmarkTemplate") as DataTemplate;
        }

        private DataTemplate CreateFilterTemplate()
        {
            return TryFindResource("FilterTemplate") as DataTemplate;
        }
        
        private void ListViewLogMessageContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            //Only update logHeaderColumn.width if right click menu is on column Header, to avoid overwriting when right click menu on Message.

            var clickParent = TryFindParent<GridViewColumnHeader>(e.OriginalSource as DependencyObject);

            if (clickParent != null )
            {
                UpdateLogHeaderWidth();
            }
        }

        /// <summary>
        /// Walks visual parents from the node upward and returns the first ancestor of type T; the
        /// start node is not tested. VisualTreeHelper.GetParent throws for a null or non-Visual
        /// node, such as a Run inside text. That case returns null, as does reaching the root.
        /// </summary>
        public static T TryFindParent<T>(DependencyObject current) where T : class
        {
            DependencyObject parentObject;
            try
            {
                parentObject = VisualTreeHelper.GetParent(current);
            }
            catch
            {
                return default(T);
            }

            if (parentObject == null)
                return default(T);

            if (parentObject is T)
                return parentObject as T;

            return TryFindParent<T>(parentObject);
        }

        /// <summary>
        /// Offers the files already open so the dialog can account for them. Only a non-empty
        /// selection switches the timeline to online mode, which SetFromNowCmdCanExecute requires,
        /// and opens the files.
        /// </summary>
        public void OpenOnline()
        {
            var filenames = vm.GetOppenedFileNames();
            var logFilenames = DialogFactory.ShowOpenOnlineDialog(this, filenames);
            if (logFilenames.Length > 0)
            {
                tmTimeLine.Online = true;
                vm.OpenFiles(logFilenames);
            }
        }

        /// <summary>
        /// The folder of the first chosen file becomes the next starting folder.
        /// </summary>
        public void OpenOffline()
        {
            string[] filenames = DialogFactory.ShowOpenOfflineDialog(vm.LogViewerSettings.LastUsedDir);
            if (filenames.Length > 0)
            {
                vm.UpdateLastUsedDir(filenames[0]);
                vm.OpenFiles(filenames);
            }
        }

        /// <summary>
        /// Closes the files selected in the file list. When none remain open, the timeline goes
        /// back to its default time filter.
        /// </summary>
        private void CloseFiles()
        {
            vm.CloseFiles(logFilesView.SelectedItems);
            if (!vm.HasOpenedFiles())
                tmTimeLine.DefaultTimeFilter = true;
        }

        /// <summary>
        /// Unchecks the files selected in the timeline's own list instead of closing them, so they
        /// stay open but drop out of the combined view.
        /// </summary>
        private void RemoveFromTimeline()
        {
            IList<VirtualLogFile> logFiles = tmTimeLine.GetSelectedVirtualLogFiles();
            vm.CheckAllFiles(false, logFiles);
        }

        /// <summary>
        /// Writes only the selected messages. The count is passed alongside the sequence, and the
        /// header list decides the columns written. Progress goes through SetProgressBar, which
        /// posts to the dispatcher.
        /// </summary>
        private async void Save()
        {
            string textFile = DialogFactory.ShowSaveToTextDialog();
            if (!String.IsNullOrEmpty(textFile))
            {
                await LogMessagesSaver.SaveLogItemsToFileAsync(
                             textFile,
                             logMessagesView.SelectedItems.Cast<VirtualMessage>(),
                             logMessagesView.SelectedItems.Count,
                             logHeaders,
                             new Action<int>(SetProgressBar));
            }
        }

        /// <summary>
        /// Same as Save, but over every item in the current view rather than the selection.
        /// </summary>
        private async void SaveAll()
        {
            string textFile = DialogFactory.ShowSaveToTextDialog();
            if (!String.IsNullOrEmpty(textFile))
            {
                await LogMessagesSaver.SaveLogItemsToFileAsync(
                             textFile,
                             logMessagesView.Items.Cast<VirtualMessage>(),
                             logMessagesView.Items.Count,
                             logHeaders,
                             new Action<int>(SetProgressBar));
            }
        }

        /// <summary>
        /// Formats the selection with the visible column layout. Any exception from formatting or
        /// from the clipboard is silently ignored.
        /// </summary>
        private void Copy()
        {
            try
            {
                string textToCopy = LogMessagesSaver
                    .GetSelectedListViewItem(logMessagesView.SelectedItems.Cast<VirtualMessage>(), logHeaders);
                Clipboard.SetText(textToCopy);
            }
            catch  { }
        }

        /// <summary>
        /// Decides whether a column takes part in highlighting. It uses the Find dialog's header
        /// list, not logHeaders: the first visible header with a matching BindName gives its
        /// IsSearchable flag, and unknown or hidden columns give false. For LogDate, a non-empty
        /// pattern must also pass MathUtil.ValidateDate.
        /// </summary>
        private bool IsSearchableColumn(string headerName, string pattern)
        {
            var lst = this.findDlg.logHeaderListView.Items.SourceCollection;
            bool searchable = false;
            foreach (LogHeader item in lst)
            {
                if (item.BindName.Equals(headerName) && item.IsVisible)
                {
                    searchable = item.IsSearchable;
                    break;
                }
            }

            if (pattern != "")
            {
                if (searchable && (headerName == "LogDate") && !MathUtil.ValidateDate(pattern))
                {
                    searchable = false;
                }
            }
            
            return searchable;
        }

        /// <summary>
        /// Drops all cell state, so the next pass treats every visible cell as new and rewrites it.
        /// It runs whenever the ListView's item set changes.
        /// </summary>
        public void HighlightReset()
        {
            lock (lock_upToDateItems)
            {
                upToDateItems.Clear();
            }
        }

        /// <summary>
        /// Posted to the dispatcher. Changes of 0.5 or less are skipped, so with integer progress
        /// only real changes are set. Example: 40 to 40 is skipped, 40 to 41 is set.
        /// </summary>
        private void SetProgressBar(int value)
        {
            this.Dispatcher.BeginInvoke((Action)(() =>
                {
                    if (Math.Abs(value - this.pgProgress.Value) > 0.5)
                    {
                        this.pgProgress.Value = value;
                    }
                }));
        }

        /// <summary>
        /// Mark-and-sweep over cell state. First, entries still Unused since the last call were not
        /// touched by any pass in between and are removed. Then every Used entry is demoted to
        /// Unused. Example: "12.3" goes Used to Unused here; a later HighlightText touch makes it
        /// Used again, and otherwise the next call removes it.
        /// </summary>
        private void UpdateUpToDateItemsWhenNewItemsAdded()
        {
            lock (lock_upToDateItems)
            {
                //clean up items that were not used since the last pass
                foreach (var key in upToDateItems.Keys.ToList()) 
                {
                    if (upToDateItems[key] == UnusedHighlighted || upToDateItems[key] == UnusedNormal)
                        upToDateItems.Remove(key);
                }

                //remark items
                foreach (var key in upToDateItems.Keys.ToList())
                {
                    switch (upToDateItems[key])
                    {
                        case UsedHighlighted:
                            {
                                upToDateItems[key] = UnusedHighlighted;
                                break;
                            }
                        case UsedNormal:
                            {
                                upToDateItems[key] = UnusedNormal;
                                break;
                            }
                    }
                }
            }
        }

        /// <summary>
        /// Created on first Find and kept afterwards, so these handlers are attached once. Changing
        /// the item set resets cell state, and each generator status change starts a highlight
        /// cycle. HighlightsHelper reads the dialog's fields, so highlighting depends on this
        /// having run.
        /// </summary>
        private void InitializeFindDialog()
        {
            findDlg = new FindDialog(vm.SearchImpl, logHeaders){ Owner = this};
            this.logMessagesView.ItemContainerGenerator.ItemsChanged += (s, a) =>
            {
                HighlightReset();
            };

            this.logMessagesView.ItemContainerGenerator.StatusChanged += (s, a) =>
            {
                HighLight();
            };
        }
   
        private void Find()
        {
            if (findDlg == null)
            {
                InitializeFindDialog();
            }
            // Shown modeless, so the user can keep using the list while the dialog is open.
            findDlg.Show();
            findDlg.Focus();
        }

        /// <summary>
        /// Starts a highlight cycle. It sweeps and demotes state, clears highlights from visible
        /// cells at once, then restarts the debounce timer so the actual highlight pass runs 30 ms
        /// after the last call.
        /// </summary>
        public void HighLight()
        {
            UpdateUpToDateItemsWhenNewItemsAdded();
            ClearHighlight();
            this.delayHighlightTimer.Stop();
            this.delayHighlightTimer.Start();
        }

        /// <summary>
        /// Runs on a thread-pool thread. Stopping first makes the timer act as one-shot. The state
        /// update happens under the lock here, but the visual-tree walk is posted to the dispatcher
        /// because it touches UI elements.
        /// </summary>
        private void delayHighlightTimer_Tick(object sender, EventArgs e)
        {
            this.delayHighlightTimer.Stop();
            UpdateUpToDateItemsWhenNewItemsAdded();
            this.Dispatcher.BeginInvoke((Action)(() => HighlightsHelper(logMessagesView)));
        }

        /// <summary>
        /// Recursively visits the visual tree below obj. For every ListViewItem found,
        /// HighlightText runs over that item's subtree once per child index. The pattern and
        /// options are read from the Find dialog at each level.
        /// </summary>
        public void HighlightsHelper(DependencyObject obj)
        {
            string pattern = findDlg.tbPattern.Text;
            bool isCaseSensitive = findDlg.cbIsCaseSensitive.IsChecked.Value;
            bool isRegExp = findDlg.cbUseRegex.IsChecked.Value;
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                var itx = obj as ListViewItem;
                if (itx != null)
                {
                    HighlightText(itx, i, pattern, isCaseSensitive, isRegExp, false);
                }
                HighlightsHelper(VisualTreeHelper.GetChild(obj, i));
            }
        }

        private void ClearHighlight()
        {
            ClearHighlightsHelper(logMessagesView);
        }

        /// <summary>
        /// Same walk as HighlightsHelper, but with an empty pattern and clearHighlights set, so
        /// cells are only given back their bound text.
        /// </summary>
        private void ClearHighlightsHelper(DependencyObject obj)
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                var itx = obj as ListViewItem;
                if (itx != null)
                {
                    HighlightText(itx, i, "", false, false, true);
                }
                ClearHighlightsHelper(VisualTreeHelper.GetChild(obj, i));
            }
        }

        /// <summary>
        /// Recurses until it reaches TextBlocks. The index passed down is the child index within
        /// the parent, so for a cell under the GridViewRowPresenter it equals the column index. A
        /// cell is rewritten only when it has no state entry, or when its entry is UnusedNormal;
        /// any other existing entry is set to UsedHighlighted and the cell is left alone. Rewriting
        /// restores the cached binding, then for highlighting posts the new inlines.
        /// </summary>
        private void HighlightText(Object itx, int index, string findString, bool isCaseSensitive, bool isRegExp, bool clearHighlights)
        {
            if (itx != null)
            {
                if (itx is TextBlock)
                {
                    var tb = itx as TextBlock;
                    // Only TextBlocks with a logical parent are handled; that parent is taken to
                    // be the row presenter holding the columns.
                    if (tb != null && tb.Parent == null)
                        return;

                    bool isSearchable = false;

                    if (tb.Parent != null)
                    {
                        var gridViewRowPresenter = (GridViewRowPresenter)tb.Parent;
                        try
                        {
                            // A column whose Header is not a LogHeader, such as the severity icon,
                            // throws here. The catch leaves isSearchable false.
                            var logHeader = (LogHeader)gridViewRowPresenter.Columns[index].Header;
                            isSearchable = IsSearchableColumn(logHeader.BindName, findString); 
                        }
                        catch
                        {
                        }
                    }

                    // Recycled containers carry WPF's disconnected-item sentinel as DataContext.
                    // They are skipped before the cast to VirtualMessage.
                    if (tb.DataContext.ToString() == "{DisconnectedItem}")
                        return;

                    var key = ((VirtualMessage)tb.DataContext).IndexEx + "." + index;

                    bool mustUpdate = false;
                    lock (lock_upToDateItems)
                    {
                        if (upToDateItems.ContainsKey(key))
                        {
                            mustUpdate = false;
                            if (upToDateItems[key] == UnusedNormal)
                            {
                                mustUpdate = true;
                                if (clearHighlights)
                                    upToDateItems[key] = UsedNormal;
                                else
                                    upToDateItems[key] = UsedHighlighted;
                            }
                            else
                                upToDateItems[key] = UsedHighlighted;
                        }
                        else
                        {
                            if (clearHighlights)
                                upToDateItems.Add(key, UsedNormal);
                            else
                                upToDateItems.Add(key, UsedHighlighted);
                            mustUpdate = true;
                        }
                    }
                    if (!mustUpdate)
                        return;

                    // The first binding seen for a column index is cached. Later rewrites set it
                    // back, which replaces any highlight inlines with the plain bound text.
                    if (!textBindingLst.ContainsKey(index) || textBindingLst[index] == null)
                        textBindingLst[index] = BindingOperations.GetBinding(tb, TextBlock.TextProperty);

                    if (textBindingLst[index] != null)
                        tb.SetBinding(TextBlock.TextProperty, textBindingLst[index]);

                    if (clearHighlights)
                        return;

                    string text = tb.Text;
                    if (text == "")
                        return;

                    try
                    {
                        // A plain pattern is escaped so it matches literally. Example: "a.b"
                        // becomes "a\.b" and no longer matches "axb". Matching ignores case unless
                        // case-sensitive is checked.
                        if (!isRegExp)
                            findString = System.Text.RegularExpressions.Regex.Escape(findString);

                        // An invalid user regex throws ArgumentException. The empty catch below
                        // then leaves the cell with its restored plain text.
                        var re = new System.Text.RegularExpressions.Regex(findString, isCaseSensitive ? System.Text.RegularExpressions.RegexOptions.None : System.Text.RegularExpressions.RegexOptions.IgnoreCase);

                        var matches = re.Matches(tb.Text);
                        // The matches are computed now, but the inlines are rebuilt in a separate
                        // dispatcher item at Normal priority.
                        this.Dispatcher.BeginInvoke((Action)(() => { HighlightTextInlines(tb, matches, isSearchable, findString, index); })
                            , System.Windows.Threading.DispatcherPriority.Normal);
                    }
                    catch 
                    {
                    }
                }
                else
                {
                    for (int x = 0; x < VisualTreeHelper.GetChildrenCount(itx as DependencyObject); x++)
                    {
                        HighlightText(VisualTreeHelper.GetChild(itx as DependencyObject, x), x, findString, isCaseSensitive, isRegExp, clearHighlights);
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds a cell as alternating plain text and yellow-backed runs. With an empty pattern,
        /// a non-searchable column or no matches it shows the plain text. Example: "error at error"
        /// with matches at 0 and 9 (length 5) gives [yellow "error"][" at "][yellow "error"]; the
        /// empty tail is skipped. Zero-length matches add no run.
        /// </summary>
        private void HighlightTextInlines(TextBlock tb, System.Text.RegularExpressions.MatchCollection matches, bool isSearchable, string findString, int index)
        {
            string text = tb.Text;
            if (findString.Length == 0 || !isSearchable || matches.Count == 0)
            {
                tb.Inlines.Clear();
                tb.Inlines.Add(text);
            }
            else
            {
                tb.Inlines.Clear();
                int i = 0;
                int n = 0;
                int lastMatchIndex = matches.Count - 1;
                foreach (System.Text.RegularExpressions.Match m in matches)
                {
                    if (m.Index > 0)
                    {
                        // n is the end of the previous match, so this is the gap between matches.
                        // Example: previous end 5 and match at 9 give Substring(5, 4), which is "
                        // at ".
                        string beforeHighlight = text.Substring(n, m.Index - n);
                        if (!string.IsNullOrEmpty(beforeHighlight))
                            tb.Inlines.Add(beforeHighlight);
                    }

                    //Highlight text
                    var afterHighlight = text.Substring(m.Index, m.Length);
                    if (!string.IsNullOrEmpty(afterHighlight))
                    {
                        var r = new Run(afterHighlight);
                        r.Background = Brushes.Yellow;
                        tb.Inlines.Add(r);
                    }

                    // After the last match, the rest of the text is appended as plain text so
                    // nothing after the final hit is lost.
                    if (lastMatchIndex == i)
                    {
                        var hiddenText = text.Substring(m.Index + m.Length);
                        if (!string.IsNullOrEmpty(hiddenText))
                            tb.Inlines.Add(hiddenText);
                    }
                    n = m.Index + m.Length;
                    i++;
                }
            }
        }

        private void ToggleBookmark()
        {
            // Flips the bookmark on the selected message. Without a selection it does nothing.
            var item = this.logMessagesView.SelectedValue as VirtualMessage;
            if (item != null)
            {
                item.IsBookmarked = !item.IsBookmarked;
            }
        }

        /// <summary>
        /// Clears the flag on every bookmarked message in the view, then refreshes the view so the
        /// bookmark cells redraw.
        /// </summary>
        private void DeleteBookmarks()
        {
            var bookmarked = (from x in this.logMessagesView.Items.Cast<VirtualMessage>() where x.IsBookmarked select x);
            foreach (var item in bookmarked)
            {
                item.IsBookmarked = false;
            }
            
            ICollectionView view = CollectionViewSource.GetDefaultView(this.logMessagesView.ItemsSource);
            view.Refresh();
        }

        /// <summary>
        /// Maps the selected row to its underlying log message and opens the properties dialog. If
        /// the dialog returns true, the filter spec is applied again, since the dialog may have
        /// changed it.
        /// </summary>
        private void LogProperties()
        {
            var virtualMessage = this.logMessagesView.SelectedValue as VirtualMessage;
            var logMessage = vm.LogManager.GetLogMesageFromVirtualMessage(virtualMessage);
            if (logMessage != null)
            {
                if (DialogFactory.ShowPropertiesDialog(this, vm.LogManager, logMessage))
                {
                    vm.LogManager.ApplyFilterSpec();
                }
            }
        }

        /// <summary>
        /// Widths are captured before the dialog opens so it edits the current layout. On OK the
        /// columns are rebuilt. A refresh frequency of 0 leaves the current frequency unchanged.
        /// </summary>
        private void ViewSettings()
        {
            var colSettingDlg = new ColumnSettingDialog(logHeaders, vm.LogViewerSettings.RefreshFrequency) { Owner = this };
            UpdateLogHeaderWidth();
            colSettingDlg.ShowDialog();
            if (colSettingDlg.DialogResult == true)
            {
                SetListViewHeader();
                uint refreshFrequency = colSettingDlg.RefreshFrequency;
                if (refreshFrequency > 0)
                {
                    vm.UpdateRefreshFrequency(refreshFrequency);
                }
            }
        }

        /// <summary>
        /// Uses the timeline's selection when the timeline tab is active, otherwise the file list's
        /// selection. With nothing selected it does nothing; otherwise it edits the filters of the
        /// selected files.
        /// </summary>
        private void Filters()
        {
            var logFiles = tabTimeline.IsSelected ? tmTimeLine.GetSelectedItems() : this.logFilesView.SelectedItems;

            if (logFiles == null || logFiles.Count == 0)
            {
                return;
            }

            var logFilesList = (from VirtualLogFile logFile in logFiles select logFile).ToList();
            EditFilters(logFilesList);
        }

        private void EditFilters(List<VirtualLogFile> logFiles)
        {
            if (DialogFactory.ShowFilterSettingDialog(this, logFiles, vm.LogManager.FilterSpec))
            {
                vm.SetFiltered(logFiles);
            }
        }

        /// <summary>
        /// A selection is required, but what gets passed on is the last applied time-filter range
        /// kept in beginning and end, not the selected files.
        /// </summary>
        private void DeleteFilters()
        {
            var sourceFiles = tabTimeline.IsSelected ? tmTimeLine.GetSelectedItems() : this.logFilesView.SelectedItems;
            if (sourceFiles == null || sourceFiles.Count == 0)
            {
                return;
            }

            vm.DeleteFilters(beginning, end);
        }

        /// <summary>
        /// The dialog edits the collection in place. Afterwards it is serialized for settings, its
        /// active set is recomputed, and the rows are refreshed so the style selector applies the
        /// new rules.
        /// </summary>
        private void EditHighLightFilters(HighLightFilterCollection highLightFilters)
        {
            DialogFactory.ShowEditHighLightFiltersDialog(this, vm.GetOppenedFiles(), highLightFilters);

            string json = HighLightFilterCollection.Serialize(highLightFilters);
            highLightFilters.UpdateActiveFilters();
            vm.UpdateHighLightFilter(json);
            logMessagesView.Items.Refresh();
        }

        private void About()
        {
            DialogFactory.ShowAboutDialog(this);
        }

        private void ListViewLogMessageMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            LogProperties();
        }

        /// <summary>
        /// Widths are captured before the header list is stored, so the saved layout includes user
        /// resizing. The updater thread is stopped only after the settings are saved.
        /// </summary>
        private void MainWindowClosed(object sender, EventArgs e)
        {
            //Build the settingsheader based on actual GridView
            UpdateLogHeaderWidth();

            vm.LogViewerSettings.LogMessagesHeader = this.logHeaders;

            string json = HighLightFilterCollection.Serialize(highLightFilters);
            vm.LogViewerSettings.HighLightFilters = json;
            vm.LogViewerSettings.Save();

            vm.StopUpdaterThread();
        }

        /// <summary>
        /// The status bar shows a 1-based line number. Example: Index 0 shows "1" and sets the
        /// timeline's current index to 1 and its slider to that message's time. A negative Index
        /// shows "0" and leaves the timeline unchanged.
        /// </summary>
        private void LogMessagesViewSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.logMessagesView.SelectedItem == null)
            {
                return;
            }

            int currentLogIndex = ((VirtualMessage)this.logMessagesView.SelectedItem).Index;

            if (currentLogIndex < 0)
            {
                currentLogIndex = 0;
            }
            else
            {
                currentLogIndex++;
                tmTimeLine.SliderCurrent = ((VirtualMessage)this.logMessagesView.SelectedItem).Data.DateTime;
                tmTimeLine.CurrentIndex = currentLogIndex;
            }

            this.tbSelectedLineTextBlock.Text = Convert.ToString(currentLogIndex);
        }

        private void LogFileItemMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var logFiles = (from VirtualLogFile logFile in logFilesView.SelectedItems select logFile).ToList();
            if (logFiles.Count > 0)
                EditFilters(logFiles);
        }

        void MessageListPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Any property change on the message list refreshes the total count, not only changes
            // to the count itself.
            this.tbTotalMessageTextBlock.Text = Convert.ToString(vm.LogManager.NumOfMessages);
        }

        private void CheckBox_All(object sender, RoutedEventArgs e)
        {
            // An indeterminate (null) state counts as unchecked, so every file in the list is then
            // unchecked.
            bool? check = ((CheckBox)e.Source).IsChecked;
            bool isChecked = (check != null) && (bool)check;
            vm.CheckAllFiles(isChecked, logFilesView.Items.Cast<VirtualLogFile>());
        }

        public void SetCxChecked(bool isChecked) {
            this.CxActive.IsChecked = isChecked;
        }

        /// <summary>
        /// SelectionChanged bubbles up from nested selectors such as list and combo boxes, so only
        /// events raised by a TabControl are handled. On the timeline tab the zoom controls are
        /// shown; the time window fields appear only once the zoom has been enabled. On other tabs
        /// all of them are hidden.
        /// </summary>
        private void tabControl1_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (!(e.Source is TabControl))
            { 
                return;
            }
            
            if (tabTimeline.IsSelected)
            {
                tbZoom.Visibility = Visibility.Visible;
                slZoom.Visibility = Visibility.Visible;
                if (!this.slZoom.IsEnabled)
                    return;
                lblTimeWindow.Visibility = Visibility.Visible;
                lbTimeWindowTo.Visibility = Visibility.Visible;
                tbDateFrom.Visibility = Visibility.Visible;
                tbDateTo.Visibility = Visibility.Visible;
                if (tmTimeLine.timelines.ContainsKey(TimeLine.TimeAxis))
                {
                    tbDateFrom.Text = tmTimeLine.SliderStart.ToString();
                    tbDateTo.Text = tmTimeLine.SliderEnd.ToString();
                }
            }
            else
            {
                lblTimeWindow.Visibility = Visibility.Hidden;
                lbTimeWindowTo.Visibility = Visibility.Hidden;
                tbDateFrom.Visibility = Visibility.Hidden;
                tbDateTo.Visibility = Visibility.Hidden;
                slZoom.Visibility = Visibility.Hidden;
                tbZoom.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// The first time-window event enables the zoom slider and toolbar and shows the window
        /// fields. When filters are to be updated, an unchanged range is ignored and a new one is
        /// stored and applied through the view model. Otherwise only the message nearest the
        /// current time is selected, with scrolling.
        /// </summary>
        private void tm_TimeChanged(object sender, TimeEventArgs e)
        {
            if (!this.slZoom.IsEnabled)
            {
                this.slZoom.IsEnabled = true;
                this.timelineToolbar.IsEnabled = true;
                tbZoom.Visibility = Visibility.Visible;
                slZoom.Visibility = Visibility.Visible;
                lblTimeWindow.Visibility = Visibility.Visible;
                lbTimeWindowTo.Visibility = Visibility.Visible;
                tbDateFrom.Visibility = Visibility.Visible;
                tbDateTo.Visibility = Visibility.Visible;
            }
            tbDateFrom.Text = e.Beginning.ToString();
            tbDateTo.Text = e.End.ToString();

            currentSlider = e.Current;

            if (e.UpdateFilters)
            {
                if (this.beginning == e.Beginning && this.end == e.End)
                    return;
                this.beginning = e.Beginning;
                this.end = e.End;
                vm.SetTimefilter(e.Beginning, e.End);
            }
            else
            {
                TimefilterUpdated(true, vm.LogManager);
            }
        }

        /// <summary>
        /// Selects the message nearest currentSlider, assuming the list is in time order. A halving
        /// search runs with Math.Round, which rounds halves to even. Example with 10 messages: step
        /// 5, index 5; then step 2 (2.5 rounds to 2) after reading message 5, giving index 7 or 3;
        /// then step 1 gives ±1, and the loop ends. The neighbour nearer in time is then preferred.
        /// </summary>
        public void TimefilterUpdated(bool allowScroll, LogManager manager)
        {
            int step = (int)Math.Round(manager.NumOfMessages / 2d, 0);
            int index = step;
            VirtualMessage currentMessage = null;
            while (step > 1)
            {
                step = (int)Math.Round(step / 2d, 0);
                currentMessage = manager.MessageList[index];
                if (currentMessage.Data.DateTime < currentSlider)
                    index += step;
                else
                    index -= step;
            }

            // The probes can step one past the end. An index at or beyond the count is pulled back
            // to count - 2.
            if (index >= manager.NumOfMessages)
            {
                index = manager.NumOfMessages - 2;
            }

            if (manager.NumOfMessages > 0)
            {
                currentMessage = manager.MessageList[index];

                if (currentSlider < currentMessage.Data.DateTime)
                {
                    // The slider lies before this message, so the previous one is taken if it is
                    // closer in time. Example: messages at 10:00 and 10:10 with the slider at
                    // 10:03 pick 10:00.
                    if (index > 0 && (currentSlider - manager.MessageList[index - 1].Data.DateTime) < (currentMessage.Data.DateTime - currentSlider))
                    {
                        currentMessage = manager.MessageList[index - 1];
                    }
                }
                else if (currentMessage.Data.DateTime < currentSlider)
                {
                    if ((manager.MessageList[index + 1].Data.DateTime - currentSlider) < (currentSlider - manager.MessageList[index].Data.DateTime))
                    {
                        currentMessage = manager.MessageList[index + 1];
                    }
                }
                // The selection changes only when it does not already sit on the slider time. If
                // the nearest message is already selected, the slider snaps to that message's time
                // instead, which avoids a selection round trip.
                if ((logMessagesView.SelectedItem == null || ((VirtualMessage)logMessagesView.SelectedItem).Data.DateTime != currentSlider) && (currentMessage.Index >= 0))
                {
                    if (logMessagesView.SelectedIndex == currentMessage.Index)
                        tmTimeLine.SliderCurrent = currentMessage.Data.DateTime;
                    else
                        messagesCollectionView.MoveCurrentToPosition(currentMessage.Index);
                    if (allowScroll)
                        Helpers.ScrollIntoView(logMessagesView, logMessagesView.SelectedIndex);
                }
            }
            else
            {
                // With no messages the slider goes back to the window start, and is set only when
                // it differs.
                if (tmTimeLine.SliderCurrent != tmTimeLine.SliderStart)
                    tmTimeLine.SliderCurrent = tmTimeLine.SliderStart;
            }
        }

        private void tm_SuspendRefresh(object sender, TimeLine.SuspendRefreshEventArgs e)
        {
            // Refresh is suspended while a timeline slider is dragged. The flag tells the view
            // model whether a range slider moved, as opposed to only the current-time slider.
            vm.SuspendRefresh(e.SliderThatMoved != SliderEnum.Current);
        }

        private void tm_ResumeRefresh(object sender, EventArgs e)
        {
            vm.ResumeRefresh();
        }

        private void tm_LogFileClicked(object sender, LogFileEventArgs e)
        {
            EditFilters(e.LogFiles);
        }

        /// <summary>
        /// Unlike SetProgressBar, this uses a synchronous Invoke, so the caller waits until the bar
        /// is updated.
        /// </summary>
        internal void SetProgress(double progress)
        {
            this.Dispatcher.Invoke(
                new Action(() =>
                {
                    this.pgProgress.Value = progress;
                }
                ));
        }

        void tm_CancelAutoRefresh(object sender, EventArgs e)
        {
            // The checkbox is bound two-way to the AutoRefresh setting, so clearing it also turns
            // the setting off and disables the auto-scroll controls.
            this.autoRefreshCheckBox.IsChecked = false;
        }

        internal void UpdateTimeline()
        {
            // The time window is computed before the split-file layout is updated.
            this.tmTimeLine.ComputeTimeWindow();
            this.tmTimeLine.SplitFilesChanged();
        }
        

        #region ToolbarButton actions

        /// <summary>
        /// Opens the button's drop-down menu below it and puts focus on the menu's editor with its
        /// text selected. The button name tells the At menu (time box) from the Last menu (period
        /// box). e is not used, so SetAtCmdExecuted can pass null.
        /// </summary>
        private void btTimelineDropDown_Click(System.Object sender, System.Windows.RoutedEventArgs e)
        {
            (sender as Button).ContextMenu.IsEnabled = true;
            (sender as Button).ContextMenu.PlacementTarget = sender as Button;
            (sender as Button).ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
            (sender as Button).ContextMenu.IsOpen = true;

            if (((Button)sender).Name == "btTimelineAtDropDown")
            {
                tbTime.SelectAll();
                FocusManager.SetFocusedElement(sender as Button, tbTime);
            }
            else
            {
                tbLastPeriodValue.SelectAll();
                FocusManager.SetFocusedElement(sender as Button, tbLastPeriodValue);
            }
        }

        /// <summary>
        /// The first menu item holds the editors. StaysOpenOnClick keeps the menu open while the
        /// user clicks into them.
        /// </summary>
        private void ContexMenu_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            ((MenuItem)((ContextMenu)sender).ItemContainerGenerator.ContainerFromIndex(0)).StaysOpenOnClick = true;
        }

        /// <summary>
        /// Limits the period text to digits and at most 5 characters. The length counts the text
        /// that would remain after the selection is replaced. Example: "12345" with nothing
        /// selected blocks more input; with "45" selected, typing is allowed.
        /// </summary>
        private void NumericTextBox_Input(object sender, TextCompositionEventArgs e)
        {
            var tb = (TextBox)sender;
            if (tb.Text.Length - tb.SelectedText.Length >= 5)
            {
                e.Handled = true;
            }
            else if (e.Text.Any(c => !Char.IsDigit(c)))
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Caps the time text at 12 characters, the length of "HH:mm:ss.fff". Input is blocked when
        /// none of its characters is a digit, ':' or '.'.
        /// </summary>
        private void TimeTextBox_Input(object sender, TextCompositionEventArgs e)
        {
            var tb = (TextBox)sender;
            if (tb.Text.Length - tb.SelectedText.Length >= 12)
            {
                e.Handled = true;
            }
            else if (!e.Text.Any(c => Char.IsDigit(c) || c == ':' || c == '.'))
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// Enter applies the At position and closes the menu without needing the OK button. The
        /// Last menu's handler below does the same for the period range.
        /// </summary>
        private void ContexMenuAt_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                tmTimeLine.SetAtPosition();
                ((ContextMenu)sender).IsOpen = false;
            }
        }

        private void ContexMenuLast_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                tmTimeLine.SetLastPeriodRange();
                ((ContextMenu)sender).IsOpen = false;
            }
        }

        /// <summary>
        /// Set when a date is picked, so that closing the calendar moves focus to the time box only
        /// after a real change.
        /// </summary>
        private bool dateChanged = false;
        private void dpDate_SelectedDateChanged(object sender, SelectionChangedEventArgs e)
        {
            // The At position is updated only when the time text also parses; the flag is set
            // either way.
            if (dpDate.SelectedDate != null && TimeSpan.TryParse(tbTime.Text, out TimeSpan pt))
                tmTimeLine.AtPosition = dpDate.SelectedDate.Value.Add(pt);
            dateChanged = true;
        }

        /// <summary>
        /// Valid time text updates the At position and hides the red-border indicator. Invalid text
        /// shows a 1-pixel border. Without a selected date nothing happens.
        /// </summary>
        private void tbTime_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (dpDate.SelectedDate != null)
            {
                if (TimeSpan.TryParse(tbTime.Text, out TimeSpan pt))
                {
                    tmTimeLine.AtPosition = dpDate.SelectedDate.Value.Add(pt);
                    tbTimeIsValid.BorderThickness = new Thickness(0);
                }
                else
                {
                    tbTimeIsValid.BorderThickness = new Thickness(1);
                }
            }
        }

        /// <summary>
        /// Only the routed focus event is marked handled for unparsable text. The border shown by
        /// tbTime_TextChanged is what flags it to the user.
        /// </summary>
        private void tbTime_LostFocus(object sender, KeyboardFocusChangedEventArgs e)
        {
            if (!TimeSpan.TryParse(tbTime.Text, out TimeSpan pt))
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// After a date is picked, focus moves to the time box with its text selected, ready for
        /// typing. The flag is then reset, so opening and closing the calendar again without a
        /// change leaves focus where it is.
        /// </summary>
        private void dpDate_CalendarClosed(object sender, RoutedEventArgs e)
        {
            if (dateChanged)
            {
                tbTime.SelectAll();
                FocusManager.SetFocusedElement(btTimelineAtDropDown, tbTime);
                tbTime.Focus();
                dateChanged = false;
            }
        }

        /// <summary>
        /// Ignores changes made by bindings while the slider is disabled. Otherwise it zooms around
        /// the middle of the visible timeline, passing the centre once in content coordinates
        /// (scroll offset plus half the visible width) and once relative to the visible area.
        /// </summary>
        private void slZoom_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (!slZoom.IsEnabled)
                return;

            tmTimeLine.Zoom(new System.Windows.Point(tmTimeLine.timelineHorizontalScroll.HorizontalOffset + tmTimeLine.timelineVisibleWidth / 2, 0), new System.Windows.Point(tmTimeLine.timelineVisibleWidth / 2, 0), 0);
        }

        private void btTimelineAtDropDown_ButtonOKClick(object sender, RoutedEventArgs e)
        {
            // The OK button takes the same path as the Set-at command; the arguments are not used
            // there. Focus then goes back to the message list.
            SetAtCmdExecuted(null, null);
            btTimelineAtDropDown.ContextMenu.IsOpen = false;
            logMessagesView.Focus();
        }

        private void btTimelineLastDropDown_ButtonOKClick(object sender, RoutedEventArgs e)
        {
            tmTimeLine.SetLastPeriodRange();
            btTimelineLastDropDown.ContextMenu.IsOpen = false;
            logMessagesView.Focus();
        }

        private void ContexMenuLast_Opened(object sender, RoutedEventArgs e)
        {
            tbLastPeriodValue.Focus();
            RemoveMenuItemSidePanel(spTimelineLast);
        }

        /// <summary>
        /// The time box is pre-filled with the time of day of the last file's end, in the same
        /// 12-character form TimeTextBox_Input allows.
        /// </summary>
        private void ContexMenuAt_Opened(object sender, RoutedEventArgs e)
        {
            tbTime.Text = tmTimeLine.Dates.LastFileEnd.ToString("HH:mm:ss.fff");
            tbTime.Focus();
            RemoveMenuItemSidePanel(spTimelineAt);
        }

        /// <summary>
        /// Climbs exactly seven visual parents from the menu's panel to a Grid in the menu
        /// template, then removes every Rectangle child from it. This requires that template shape:
        /// if the seventh ancestor is not a Grid, the cast gives null. Rectangles are collected
        /// first and removed in a second loop, because removing from the collection while
        /// enumerating it would break the enumeration.
        /// </summary>
        private void RemoveMenuItemSidePanel(StackPanel sp)
        {
            DependencyObject dp = sp;
            for (int i = 0; i < 7; i++)
                dp = VisualTreeHelper.GetParent(dp);
            var children = (dp as Grid).Children;
            List<UIElement> rectList = new List<UIElement>();

            foreach (var child in children)
            {
                if (child as Rectangle != null)
                {
                    rectList.Add(child as UIElement);
                }
            }

            foreach (var r in rectList)
            {
                if (r as Rectangle != null)
                {
                    children.Remove(r);
                }
            }
            rectList.Clear();            
        }

        /// <summary>
        /// Each setting is bound two-way to both a menu item and a checkbox, so the two stay in
        /// step with each other and the settings object. The AutoRefresh binding also drives
        /// IsEnabled of both auto-scroll controls, so auto-scroll can be toggled only while
        /// auto-refresh is on. AutoMove is pushed into the timeline too.
        /// </summary>
        private void SetupUiBinding()
        {
            Binding binding = new Binding("AutoRefresh") { Source = vm.LogViewerSettings, Mode = BindingMode.TwoWay, BindsDirectlyToSource = true, NotifyOnSourceUpdated = true, NotifyOnTargetUpdated = true };
            MenuAutoRefresh.SetBinding(MenuItem.IsCheckedProperty, binding);
            autoRefreshCheckBox.SetBinding(CheckBox.IsCheckedProperty, binding);
            MenuAutoScroll.SetBinding(MenuItem.IsEnabledProperty, binding);
            autoScrollCheckBox.SetBinding(CheckBox.IsEnabledProperty, binding);

            binding = new Binding("AutoScroll") { Source = vm.LogViewerSettings, Mode = BindingMode.TwoWay, BindsDirectlyToSource = true, NotifyOnSourceUpdated = true, NotifyOnTargetUpdated = true };
            MenuAutoScroll.SetBinding(MenuItem.IsCheckedProperty, binding);
            autoScrollCheckBox.SetBinding(CheckBox.IsCheckedProperty, binding);

            binding = new Binding("AlwaysOnTop") { Source = vm.LogViewerSettings, Mode = BindingMode.TwoWay, BindsDirectlyToSource = true, NotifyOnSourceUpdated = true, NotifyOnTargetUpdated = true };
            MenuAlwaysOnTop.SetBinding(MenuItem.IsCheckedProperty, binding);
            alwaysOnTopCheckBox.SetBinding(CheckBox.IsCheckedProperty, binding);

            binding = new Binding("EnableHighLightFilters") { Source = vm.LogViewerSettings, Mode = BindingMode.TwoWay, BindsDirectlyToSource = true, NotifyOnSourceUpdated = true, NotifyOnTargetUpdated = true };
            MenuEnableHighLightFilters.SetBinding(MenuItem.IsCheckedProperty, binding);
            enableHighLightFiltersCheckBox.SetBinding(CheckBox.IsCheckedProperty, binding);

            binding = new Binding("SplitFiles") { Source = vm.LogViewerSettings, Mode = BindingMode.TwoWay, BindsDirectlyToSource = true, NotifyOnSourceUpdated = true, NotifyOnTargetUpdated = true };
            SplitFiles.SetBinding(MenuItem.IsCheckedProperty, binding);
            cxSplitFiles.SetBinding(CheckBox.IsCheckedProperty, binding);

            binding = new Binding("AutoMove") { Source = vm.LogViewerSettings, Mode = BindingMode.TwoWay, BindsDirectlyToSource = true, NotifyOnSourceUpdated = true, NotifyOnTargetUpdated = true };
            AutoMove.SetBinding(MenuItem.IsCheckedProperty, binding);
            cxAutomMove.SetBinding(CheckBox.IsCheckedProperty, binding);
            tmTimeLine.SetBinding(TimeLine.AutoMoveProperty, binding);

            binding = new Binding("LastPeriod") { Source = vm.LogViewerSettings, Mode = BindingMode.TwoWay, BindsDirectlyToSource = true, NotifyOnSourceUpdated = true, NotifyOnTargetUpdated = true };
            // ItemsSource is set before SelectedItem is bound, so the stored setting can be
            // matched against an item in the list.
            cbLastPeriod.ItemsSource = Helpers.timeList;
            cbLastPeriod.SetBinding(ComboBox.SelectedItemProperty, binding);
            cbLastPeriod.SelectedIndex = 1;
            binding = new Binding("LastPeriodValue") { Source = vm.LogViewerSettings, Mode = BindingMode.TwoWay, BindsDirectlyToSource = true, NotifyOnSourceUpdated = true, NotifyOnTargetUpdated = true };
            tbLastPeriodValue.SetBinding(TextBox.TextProperty, binding);

            binding = new Binding("OffsetForward") { Source = vm.LogViewerSettings, Mode = BindingMode.TwoWay, BindsDirectlyToSource = true, NotifyOnSourceUpdated = true, NotifyOnTargetUpdated = true };
            cbOffsetForward.ItemsSource = Helpers.timeList;
            cbOffsetForward.SetBinding(ComboBox.SelectedItemProperty, binding);
            cbOffsetForward.SelectedIndex = 1;
            binding = new Binding("OffsetForwardValue") { Source = vm.LogViewerSettings, Mode = BindingMode.TwoWay, BindsDirectlyToSource = true, NotifyOnSourceUpdated = true, NotifyOnTargetUpdated = true };
            tbOffsetForwardValue.SetBinding(TextBox.TextProperty, binding);

            binding = new Binding("OffsetBackward") { Source = vm.LogViewerSettings, Mode = BindingMode.TwoWay, BindsDirectlyToSource = true, NotifyOnSourceUpdated = true, NotifyOnTargetUpdated = true };
            cbOffsetBackward.ItemsSource = Helpers.timeList;
            cbOffsetBackward.SetBinding(ComboBox.SelectedItemProperty, binding);
            cbOffsetBackward.SelectedIndex = 1;
            binding = new Binding("OffsetBackwardValue") { Source = vm.LogViewerSettings, Mode = BindingMode.TwoWay, BindsDirectlyToSource = true, NotifyOnSourceUpdated = true, NotifyOnTargetUpdated = true };
            tbOffsetBackwardValue.SetBinding(TextBox.TextProperty, binding);

            // One-way bindings feed the period and offset settings into the timeline's dependency
            // properties, so the timeline follows settings changes but never writes them back.
            binding = new Binding("LastPeriod") { Source = vm.LogViewerSettings, Mode = BindingMode.OneWay, BindsDirectlyToSource = true, NotifyOnSourceUpdated = false, NotifyOnTargetUpdated = true };
            tmTimeLine.SetBinding(TimeLine.LastPeriodProperty, binding);
            binding = new Binding("LastPeriodValue") { Source = vm.LogViewerSettings, Mode = BindingMode.OneWay, BindsDirectlyToSource = true, NotifyOnSourceUpdated = false, NotifyOnTargetUpdated = true };
            tmTimeLine.SetBinding(TimeLine.LastPeriodValueProperty, binding);
            binding = new Binding("OffsetForward") { Source = vm.LogViewerSettings, Mode = BindingMode.OneWay, BindsDirectlyToSource = true, NotifyOnSourceUpdated = false, NotifyOnTargetUpdated = true };
            tmTimeLine.SetBinding(TimeLine.OffsetForwardProperty, binding);
            binding = new Binding("OffsetForwardValue") { Source = vm.LogViewerSettings, Mode = BindingMode.OneWay, BindsDirectlyToSource = true, NotifyOnSourceUpdated = false, NotifyOnTargetUpdated = true };
            tmTimeLine.SetBinding(TimeLine.OffsetForwardValueProperty, binding);
            binding = new Binding("OffsetBackward") { Source = vm.LogViewerSettings, Mode = BindingMode.OneWay, BindsDirectlyToSource = true, NotifyOnSourceUpdated = false, NotifyOnTargetUpdated = true };
            tmTimeLine.SetBinding(TimeLine.OffsetBackwardProperty, binding);
            binding = new Binding("OffsetBackwardValue") { Source = vm.LogViewerSettings, Mode = BindingMode.OneWay, BindsDirectlyToSource = true, NotifyOnSourceUpdated = false, NotifyOnTargetUpdated = true };
            tmTimeLine.SetBinding(TimeLine.OffsetBackwardValueProperty, binding);

            // The zoom slider edits the timeline's UnitSize through the converter, and its range
            // follows the timeline's min and max unit sizes through the same converter.
            binding = new Binding("UnitSize") { Source = this.tmTimeLine, Mode = BindingMode.TwoWay, BindsDirectlyToSource = true, NotifyOnSourceUpdated = true, NotifyOnTargetUpdated = true, Converter = new UnitSizeToZoomConverter() };
            this.slZoom.SetBinding(Slider.ValueProperty, binding);
            binding = new Binding("MinUnitSize") { Source = this.tmTimeLine, Mode = BindingMode.OneWay, BindsDirectlyToSource = true, NotifyOnSourceUpdated = false, NotifyOnTargetUpdated = true, Converter = new UnitSizeToZoomConverter() };
            this.slZoom.SetBinding(Slider.MinimumProperty, binding);
            binding = new Binding("MaxUnitSize") { Source = this.tmTimeLine, Mode = BindingMode.OneWay, BindsDirectlyToSource = true, NotifyOnSourceUpdated = false, NotifyOnTargetUpdated = true, Converter = new UnitSizeToZoomConverter() };
            this.slZoom.SetBinding(Slider.MaximumProperty, binding);

            // The date picker follows the last file's end date, one-way, so the At menu opens on
            // the latest day.
            binding = new Binding("LastFileEnd") { Source = this.tmTimeLine.Dates, Mode = BindingMode.OneWay, BindsDirectlyToSource = true, NotifyOnSourceUpdated = false, NotifyOnTargetUpdated = true, Converter = new DateTimeToDateConverter() };
            dpDate.SetBinding(DatePicker.SelectedDateProperty, binding);
        }

        /// <summary>
        /// Registers each shortcut as a KeyBinding plus a CommandBinding. Gestures added to
        /// logMessagesView (Save, Copy, Select all, Properties, Auto-size) fire only while focus is
        /// inside the message list. Most command handlers still sit on the window, where the routed
        /// command bubbles up to them. OpenOnline and SaveAll get no key gesture here.
        /// </summary>
        private void SetInputGestures()
        {
            #region OpenOffline

            var gestureOpen = new KeyGesture(Key.O, ModifierKeys.Control, "Ctrl+O");
            var bindingOpen = new KeyBinding(ApplicationCommands.Open, gestureOpen);
            this.InputBindings.Add(bindingOpen);
            var cbOpen = new CommandBinding(ApplicationCommands.Open, this.OpenCmdExecuted, this.OpenCmdCanExecute);
            this.CommandBindings.Add(cbOpen);

            #endregion

            #region SetLastRangeCommand

            var gestureSetLastRange = new KeyGesture(Key.L, ModifierKeys.Control | ModifierKeys.Shift, "Ctrl+Shift+L");
            var bindingSetLastRange = new KeyBinding(AppCommands.SetLastRangeCmd, gestureSetLastRange);
            this.InputBindings.Add(bindingSetLastRange);
            var cmbSetLastRange = new CommandBinding(AppCommands.SetLastRangeCmd, this.SetLastRangeCmdExecuted, this.SetLastRAngeCmdCanExecute);
            this.CommandBindings.Add(cmbSetLastRange);

            #endregion

            #region SetAtCommand

            var gestureSetAt = new KeyGesture(Key.P, ModifierKeys.Control | ModifierKeys.Shift, "Ctrl+Shift+P");
            var bindingSetAt = new KeyBinding(AppCommands.SetAtCmd, gestureSetAt);
            this.InputBindings.Add(bindingSetAt);
            var cmbSetAt = new CommandBinding(AppCommands.SetAtCmd, this.SetAtCmdExecuted, this.SetAtCmdCanExecute);
            this.CommandBindings.Add(cmbSetAt);

            #endregion

            #region SetEntireRangeCommand

            var gestureSetEntireRange = new KeyGesture(Key.A, ModifierKeys.Control | ModifierKeys.Shift, "Ctrl+Shift+A");
            var bindingSetEntireRange = new KeyBinding(AppCommands.SetEntireRangeCmd, gestureSetEntireRange);
            this.InputBindings.Add(bindingSetEntireRange);
            var cmbSetEntireRange = new CommandBinding(AppCommands.SetEntireRangeCmd, this.SetEntireCmdExecuted, this.SetEntireCmdCanExecute);
            this.CommandBindings.Add(cmbSetEntireRange);

            #endregion

            #region SetFromNowCommand

            var gestureSetFromNow = new KeyGesture(Key.N, ModifierKeys.Control | ModifierKeys.Shift, "Ctrl+Shift+N");
            var bindingSetFromNow = new KeyBinding(AppCommands.SetFromNowCmd, gestureSetFromNow);
            this.InputBindings.Add(bindingSetFromNow);
            var cmbSetFromNow = new CommandBinding(AppCommands.SetFromNowCmd, this.SetFromNowCmdExecuted, this.SetFromNowCmdCanExecute);
            this.CommandBindings.Add(cmbSetFromNow);

            #endregion

            #region OpenOnline

            var cbOpenOnline = new CommandBinding(AppCommands.OpenOnline, this.OpenOnlineCmdExecuted, this.OpenOnlineCmdCanExecute);
            this.CommandBindings.Add(cbOpenOnline);

            #endregion

            #region Save

            var gestureSave = new KeyGesture(Key.S, ModifierKeys.Control, "Ctrl+S");
            var bindingSave = new KeyBinding(ApplicationCommands.Save, gestureSave);
            this.logMessagesView.InputBindings.Add(bindingSave);
            var cbSave = new CommandBinding(ApplicationCommands.Save, this.SaveCmdExecuted, this.SaveCmdCanExecute);
            this.CommandBindings.Add(cbSave);

            #endregion

            #region SaveAll

            var cbSaveAll = new CommandBinding(AppCommands.SaveAll, this.SaveAllCmdExecuted, this.SaveAllCmdCanExecute);
            this.CommandBindings.Add(cbSaveAll);

            #endregion

            #region Copy

            var gestureCopy = new KeyGesture(Key.C, ModifierKeys.Control, "Ctrl+C");
            var bindingCopy = new KeyBinding(ApplicationCommands.Copy, gestureCopy);
            this.logMessagesView.InputBindings.Add(bindingCopy);
            var cbCopy = new CommandBinding(ApplicationCommands.Copy, this.CopyCmdExecuted, this.CopyCmdCanExecute);
            this.CommandBindings.Add(cbCopy);

            #endregion

            #region SelectAll

            // Ctrl+A selects all rows, while Ctrl+Shift+A (registered above) sets the timeline to
            // the entire range. The modifiers keep the two gestures apart.
            var gestureSelectAll = new KeyGesture(Key.A, ModifierKeys.Control);
            var bindingSelectAll = new KeyBinding(ApplicationCommands.SelectAll, gestureSelectAll);
            this.logMessagesView.InputBindings.Add(bindingSelectAll);
            var cmbSelectAll = new CommandBinding(ApplicationCommands.SelectAll, this.SelectAllCmdExecuted, this.SelectAllCmdCanExecute);
            this.logMessagesView.CommandBindings.Add(cmbSelectAll);
            #endregion

            #region Close

            var gestureClose = new KeyGesture(Key.Delete, ModifierKeys.None, "Del");
            var bindingClose = new KeyBinding(ApplicationCommands.Close, gestureClose);
            // One Del KeyBinding instance is added to both file lists. The Close command routes to
            // the nearest CommandBinding: in the file list it closes files, in the timeline list
            // it only removes them from the timeline.
            this.logFilesView.InputBindings.Add(bindingClose);
            tmTimeLine.logFilesView2.InputBindings.Add(bindingClose);
            var cbClose = new CommandBinding(ApplicationCommands.Close, this.CloseCmdExecuted, this.CloseCmdCanExecute);
            this.logFilesView.CommandBindings.Add(cbClose);

            var cbRemove = new CommandBinding(ApplicationCommands.Close, this.RemoveCmdExecuted, this.RemoveCmdCanExecute);
            tmTimeLine.logFilesView2.CommandBindings.Add(cbRemove);

            #endregion

            #region Find

            var gestureFind = new KeyGesture(Key.F, ModifierKeys.Control, "Ctrl+F");
            var bindingFind = new KeyBinding(ApplicationCommands.Find, gestureFind);
            this.InputBindings.Add(bindingFind);
            var cbFind = new CommandBinding(ApplicationCommands.Find, this.FindCmdExecuted, this.FindCmdCanExecute);
            this.CommandBindings.Add(cbFind);

            var gestureFindNext = new KeyGesture(Key.F3, ModifierKeys.None, "F3");
            var bindingFindNext = new KeyBinding(AppCommands.FindNextCmd, gestureFindNext);
            this.InputBindings.Add(bindingFindNext);
            var cbFindNext = new CommandBinding(AppCommands.FindNextCmd, this.FindNextCmdExecuted, this.FindNextCmdCanExecute);
            this.CommandBindings.Add(cbFindNext);

            var gestureFindPrev = new KeyGesture(Key.F3, ModifierKeys.Shift, "Shift+F3");
            var bindingFindPrev = new KeyBinding(AppCommands.FindPrevCmd, gestureFindPrev);
            this.InputBindings.Add(bindingFindPrev);
            var cbFindPrev = new CommandBinding(AppCommands.FindPrevCmd, this.FindPrevCmdExecuted, this.FindPrevCmdCanExecute);
            this.CommandBindings.Add(cbFindPrev);
            #endregion

            #region Filter

            var gestureFilter = new KeyGesture(Key.I, ModifierKeys.Control, "Ctrl+I");
            var bindingFilter = new KeyBinding(AppCommands.FiltersCmd, gestureFilter);
            this.InputBindings.Add(bindingFilter);
            var cbFilter = new CommandBinding(AppCommands.FiltersCmd, this.FilterCmdExecuted, this.FilterCmdCanExecute);
            this.CommandBindings.Add(cbFilter);

            var gestureDeleteFilter = new KeyGesture(Key.D, ModifierKeys.Control, "Ctrl+D");
            var bindingDeleteFilter = new KeyBinding(AppCommands.DeleteFiltersCmd, gestureDeleteFilter);
            this.InputBindings.Add(bindingDeleteFilter);
            var cbDeleteFilter = new CommandBinding(AppCommands.DeleteFiltersCmd, this.DeleteFilterCmdExecuted, this.DeleteFilterCmdCanExecute);
            this.CommandBindings.Add(cbDeleteFilter);

            #endregion

            #region HighLightFilter

            var gestureHighLightFilter = new KeyGesture(Key.H, ModifierKeys.Control, "Ctrl+H");
            var bindingHighLightFilter = new KeyBinding(AppCommands.HighLightFiltersCmd, gestureHighLightFilter);
            this.InputBindings.Add(bindingHighLightFilter);
            // Without a CanExecute handler, WPF treats this command as always executable.
            var cbHighLightFilter = new CommandBinding(AppCommands.HighLightFiltersCmd, this.HighLightFilterCmdExecuted);
            this.CommandBindings.Add(cbHighLightFilter);

            #endregion

            #region Properties

            var gesturePropeties = new KeyGesture(Key.Return, ModifierKeys.Control, "Ctrl+Enter");
            var bindingProperties = new KeyBinding(ApplicationCommands.Properties, gesturePropeties);
            this.logMessagesView.InputBindings.Add(bindingProperties);
            var cbHighLightFilters = new CommandBinding(ApplicationCommands.Properties, this.PropertiesCmdExecuted, this.PropertiesCmdCanExecute);
            this.CommandBindings.Add(cbHighLightFilters);

            #endregion

            #region Refresh

            var gestureRefresh = new KeyGesture(Key.F5, ModifierKeys.None, "F5");
            var bindingRefresh = new KeyBinding(NavigationCommands.Refresh, gestureRefresh);
            this.InputBindings.Add(bindingRefresh);
            var cbRefresh = new CommandBinding(NavigationCommands.Refresh, this.RefreshCmdExecuted, this.RefreshCmdCanExecute);
            this.CommandBindings.Add(cbRefresh);

            #endregion

            #region About

            var gestureAbout = new KeyGesture(Key.F1, ModifierKeys.None, "F1");
            var bindingFAbout = new KeyBinding(ApplicationCommands.Help, gestureAbout);
            this.InputBindings.Add(bindingFAbout);
            var cbAbout = new CommandBinding(ApplicationCommands.Help, this.AboutCmdExecuted, this.AboutCmdCanExecute);
            this.CommandBindings.Add(cbAbout);

            #endregion

            #region AutoSizeMessageView

            var gestureAutoSizeMessageView = new KeyGesture(Key.Add, ModifierKeys.Control, "Ctrl+Add");
            var bindingAutoSizeMessageView = new KeyBinding(AppCommands.AutoSizeMessageViewCmd, gestureAutoSizeMessageView);
            this.logMessagesView.InputBindings.Add(bindingAutoSizeMessageView);
            var cbAutoSizeMessageView = new CommandBinding(AppCommands.AutoSizeMessageViewCmd, this.AutoSizeMessageViewCmdExecuted, this.AutoSizeMessageViewCmdCanExecute);
            this.logMessagesView.CommandBindings.Add(cbAutoSizeMessageView);
            #endregion

            #region ToggleBookmarks
            var gestureBookmark = new KeyGesture(Key.F9, ModifierKeys.None, "F9");
            var bindingBookmark = new KeyBinding(AppCommands.BookmarkCmd, gestureBookmark);
            this.InputBindings.Add(bindingBookmark);
            var cbBookmark = new CommandBinding(AppCommands.BookmarkCmd, this.BookmarkCmdExecuted, this.BookmarkCmdCanExecute);
            this.CommandBindings.Add(cbBookmark);

            var gestureDeleteBookmarks = new KeyGesture(Key.F10, ModifierKeys.None, "F10");
            var bindingDeleteBookmarks = new KeyBinding(AppCommands.DeleteBookmarksCmd, gestureDeleteBookmarks);
            this.InputBindings.Add(bindingDeleteBookmarks);
            var cbDeleteBookmarks = new CommandBinding(AppCommands.DeleteBookmarksCmd, this.DeleteBookmarksCmdExecuted, this.DeleteBookmarksCmdCanExecute);
            this.CommandBindings.Add(cbDeleteBookmarks);

            #endregion

            #region Find bookmark

            var gestureFindNextBookmark = new KeyGesture(Key.F2, ModifierKeys.None, "F2");
            var bindingFindNextBookmark = new KeyBinding(AppCommands.FindNextBookmarkCmd, gestureFindNextBookmark);
            this.InputBindings.Add(bindingFindNextBookmark);
            var cbFindNextBookmark = new CommandBinding(AppCommands.FindNextBookmarkCmd, this.FindNextBookmarkCmdExecuted, this.FindNextBookmarkCmdCanExecuted);
            this.CommandBindings.Add(cbFindNextBookmark);

            var gestureFindPrevBoormark = new KeyGesture(Key.F2, ModifierKeys.Shift, "Shift+F2");
            var bindingFindPrevBoormark = new KeyBinding(AppCommands.FindPrevBookmarkCmd, gestureFindPrevBoormark);
            this.InputBindings.Add(bindingFindPrevBoormark);
            var cbFindPrevBookmark = new CommandBinding(AppCommands.FindPrevBookmarkCmd, this.FindPrevBookmarkCmdExecuted, this.FindPrevBookmarkCmdCanExecuted);
            this.CommandBindings.Add(cbFindPrevBookmark);
            #endregion
        }

        /// <summary>
        /// Setting Width to NaN auto-sizes a GridView column only when the value actually changes.
        /// Assigning ActualWidth first makes sure the following NaN triggers a new measure, even
        /// for columns already on auto width.
        /// </summary>
        private void AutoSizeMessageViewCmdExecuted(object target, ExecutedRoutedEventArgs e)
        {
            foreach (GridViewColumn col in this.messagesGridView.Columns)
            {
                col.Width = col.ActualWidth;
                col.Width = Double.NaN;
            }
        }
        private void AutoSizeMessageViewCmdCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = !(vm.LogManager.MessageList.Count == 0);
        }
        private void SetLastRangeCmdExecuted(object target, ExecutedRoutedEventArgs e)
        {
            this.tmTimeLine.SetLastPeriodRange();
        }

        private void SetLastRAngeCmdCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = tmTimeLine.SourceFiles.Count > 0;
        }

        /// <summary>
        /// With a date and a parsable time, the timeline jumps to the At position. Otherwise the At
        /// drop-down is opened so the user can enter them.
        /// </summary>
        private void SetAtCmdExecuted(object target, ExecutedRoutedEventArgs e)
        {
            if (dpDate.SelectedDate != null && TimeSpan.TryParse(tbTime.Text, out TimeSpan pt))
            {
                this.tmTimeLine.SetAtPosition();
            }
            else
                btTimelineDropDown_Click(btTimelineAtDropDown, null);
        }

        private void SetAtCmdCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = tmTimeLine.SourceFiles.Count > 0;
        }

        private void SetFromNowCmdExecuted(object target, ExecutedRoutedEventArgs e)
        {
            this.tmTimeLine.SetFromNowRange();
        }

        private void SetFromNowCmdCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            // Set-from-now works only in online mode, which OpenOnline turns on, and only with
            // files on the timeline.
            e.CanExecute = tmTimeLine.Online && tmTimeLine.SourceFiles.Count > 0;
        }

        private void SetEntireCmdExecuted(object target, ExecutedRoutedEventArgs e)
        {
            this.tmTimeLine.SetEntireRange();
        }

        private void SetEntireCmdCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = tmTimeLine.SourceFiles.Count > 0;
        }

        private void OpenCmdExecuted(object target, ExecutedRoutedEventArgs e)
        {
            OpenOffline();
        }

        private void OpenCmdCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void OpenOnlineCmdExecuted(object target, ExecutedRoutedEventArgs e)
        {
            OpenOnline();
        }

        private void OpenOnlineCmdCanExecute(object target, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void SaveCmdExecuted(object target, ExecutedRoutedEventArgs e)
        {
            Save();
        }

        private void SaveCmdCanExecute(object target, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = !(this.messagesCollectionView.IsEmpty) && (this.messagesCollectionView.CurrentPosition >= -1);
        }

        private void SaveAllCmdExecuted(object target, ExecutedRoutedEventArgs e)
        {
            SaveAll();
        }

        private void SaveAllCmdCanExecute(object target, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = !(this.messagesCollectionView.IsEmpty);
        }

        private void BookmarkCmdExecuted(object target, ExecutedRoutedEventArgs e)
        {
            ToggleBookmark();
        }

        private void BookmarkCmdCanExecute(object target, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = !this.messagesCollectionView.IsEmpty && (this.messagesCollectionView.CurrentPosition >= -1);
        }

        private void DeleteBookmarksCmdExecuted(object target, ExecutedRoutedEventArgs e)
        {
            DeleteBookmarks();
        }

        private void DeleteBookmarksCmdCanExecute(object target, CanExecuteRoutedEventArgs e)
        {
            // Bookmark commands also need at least one bookmark, counted by the message list
            // behind the view.
            e.CanExecute = !this.messagesCollectionView.IsEmpty && this.messagesCollectionView.CurrentPosition >= -1
                && ((VirtualMessageList)this.logMessagesView.Items.SourceCollection).BookmarksCount > 0;
        }

        private void FindNextBookmarkCmdExecuted(object target, ExecutedRoutedEventArgs e)
        {
            // The wait cursor is forced over the whole app during the bookmark search and cleared
            // afterwards.
            Mouse.OverrideCursor = Cursors.Wait;
            this.vm.SearchImpl.FindBookmark(SearchDirection.Forward);
            Mouse.OverrideCursor = null;
        }

        private void FindNextBookmarkCmdCanExecuted(object target, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = !this.messagesCollectionView.IsEmpty && this.messagesCollectionView.CurrentPosition >= -1
                && ((VirtualMessageList)this.logMessagesView.Items.SourceCollection).BookmarksCount > 0;
        }

        private void FindPrevBookmarkCmdExecuted(object target, ExecutedRoutedEventArgs e)
        {
            Mouse.OverrideCursor = Cursors.Wait;
            this.vm.SearchImpl.FindBookmark(SearchDirection.Prev);
            Mouse.OverrideCursor = null;
        }

        private void FindPrevBookmarkCmdCanExecuted(object target, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = !this.messagesCollectionView.IsEmpty && this.messagesCollectionView.CurrentPosition >= -1
                && ((VirtualMessageList)this.logMessagesView.Items.SourceCollection).BookmarksCount > 0;
        }

        private void CopyCmdExecuted(object target, ExecutedRoutedEventArgs e)
        {
            Copy();
        }

        private void CopyCmdCanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = !(this.messagesCollectionView.IsEmpty) && (this.messagesCollectionView.CurrentPosition >= -1);
        }

        private void SelectAllCmdExecuted(object target, ExecutedRoutedEventArgs e)
        {
            this.logMessagesView.SelectAll();
        }

        private void SelectAllCmdCanExecute(object target, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void FindCmdExecuted(object target, ExecutedRoutedEventArgs e)
        {
            Find();
        }

        private void FindCmdCanExecute(object target, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = vm.LogManager.LogFileReader.NumOfMessages > 0;
        }

        /// <summary>
        /// With no search pattern yet, F3 opens the Find dialog instead of searching. Marking the
        /// event handled stops it from routing further.
        /// </summary>
        private void FindNextCmdExecuted(object target, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;
            if (String.IsNullOrEmpty(vm.SearchImpl.Pattern))
            {
                Find();
            }
            else
            {
                vm.SearchImpl.FindNext();
            }
        }

        private void FindNextCmdCanExecute(object target, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = vm.SearchImpl.CanFind;
        }

        private void FindPrevCmdExecuted(object target, ExecutedRoutedEventArgs e)
        {
            e.Handled = true;
            if (String.IsNullOrEmpty(vm.SearchImpl.Pattern))
            {
                Find();
            }
            else
            {
                vm.SearchImpl.FindPrev();
            }
        }

        private void FindPrevCmdCanExecute(object target, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = vm.SearchImpl.CanFind;
        }

        private void FilterCmdExecuted(object target, ExecutedRoutedEventArgs e)
        {
            Filters();
        }

        private void DeleteFilterCmdExecuted(object target, ExecutedRoutedEventArgs e)
        {
            DeleteFilters();
        }

        private void DeleteFilterCmdCanExecute(object target, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = logFilesView.SelectedItems.Count > 0 || tmTimeLine.HasSelectedVirtualLogFiles();
        }

        private void FilterCmdCanExecute(object target, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = logFilesView.SelectedItems.Count > 0 || tmTimeLine.HasSelectedVirtualLogFiles();
        }

        private void HighLightFilterCmdExecuted(object target, ExecutedRoutedEventArgs e)
        {
            EditHighLightFilters(this.highLightFilters);
        }

        private void PropertiesCmdExecuted(object target, ExecutedRoutedEventArgs e)
        {
            LogProperties();
        }

        private void PropertiesCmdCanExecute(object target, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = !this.messagesCollectionView.IsEmpty && (this.messagesCollectionView.CurrentPosition >= -1);
        }

        /// <summary>
        /// Manual refresh runs only while auto-refresh is off, and moves focus to the message list
        /// first.
        /// </summary>
        private void RefreshCmdExecuted(object target, ExecutedRoutedEventArgs e)
        {
            if (autoRefreshCheckBox.IsChecked == false)
            {
                this.logMessagesView.Focus();
                vm.LogManager.SetAutoRefresh(false);
            }
        }

        private void RefreshCmdCanExecute(object target, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = autoRefreshCheckBox.IsChecked == false;
        }

        private void AboutCmdExecuted(object target, ExecutedRoutedEventArgs e)
        {
            About();
        }

        private void AboutCmdCanExecute(object target, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void PropertiesMouseExecuted(object target, ExecutedRoutedEventArgs e)
        {
            LogProperties();
        }

        private void PropertiesMouseCanExecute(object target, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
        }

        private void CloseCmdExecuted(object target, ExecutedRoutedEventArgs e)
        {
            CloseFiles();
        }
        private void RemoveCmdExecuted(object target, ExecutedRoutedEventArgs e)
        {
            RemoveFromTimeline();
        }

        private void CloseCmdCanExecute(object target, CanExecuteRoutedEventArgs e)
        {
            // Close is enabled only while the tab at index 1 is selected and the file list has a
            // selection. Remove below needs tab index 0 and a selection in the timeline's list.
            e.CanExecute = tabControl1.SelectedIndex == 1 && logFilesView.SelectedIndex != -1;
        }

        private void RemoveCmdCanExecute(object target, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = tabControl1.SelectedIndex == 0 && tmTimeLine.logFilesView2.SelectedIndex != -1;
        }

        #endregion

        /// <summary>
        /// Provides drag and drop support of logfiles for the MainWindow
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void MainWindowDrop(object sender, System.Windows.DragEventArgs e)
        {
            // Only file drops are accepted; other drag data is ignored. The dropped paths go to
            // the view model as they are.
            IDataObject data = e.Data;
            if (!data.GetDataPresent(DataFormats.FileDrop))
                return;
            string[] logFilenames = data.GetData(DataFormats.FileDrop) as string[];
            vm.AcceptDrop(logFilenames);
        }

        /// <summary>
        /// Build a headerContextMenu.
        /// Get the header from loghader collection, list them with checkbox.
        /// Add a reset function as the last item.
        /// </summary>
        /// <returns>headerContextMenu defined</returns>
        private ContextMenu SetHeaderContextMenu()
        {
            var menuItemHeaderTemplate = TryFindResource("MenuItemHeaderTemplate") as DataTemplate;
            var headerContextMenu = new ContextMenu();

            // Every header gets a checkable item, hidden ones included, so the user can show them
            // again. Toggling an item changes IsVisible and rebuilds the columns, which also
            // creates a fresh menu.
            foreach (var lh in logHeaders)
            {
                var fieldMenu = new MenuItem
                {
                    Header = lh,
                    IsCheckable = true,
                    IsChecked = lh.IsVisible
                };
                fieldMenu.Unchecked += HeaderContextMenuItemUnchecked;
                fieldMenu.Checked += HeaderContextMenuItemChecked;
                fieldMenu.HeaderTemplate = menuItemHeaderTemplate;
                headerContextMenu.Items.Add(fieldMenu);
            }
            headerContextMenu.Items.Add(new Separator());
            var resetColumn = new MenuItem
            {
                Header = "Reset columns",
                ToolTip = "Reset default order and width of columns",
                IsCheckable = false
            };
            // Reset puts back the default column set, order and widths in logHeaders, then
            // rebuilds the grid from them.
            resetColumn.Click += (sender, e) =>
            {
                logHeaders.SetDefaultColumnHeader();
                SetListViewHeader();
            };
            headerContextMenu.Items.Add(resetColumn);

            return headerContextMenu;
        }

        /// <summary>
        /// Both check handlers only change the header's visibility flag; SetListViewHeader then
        /// rebuilds all columns and the menu from logHeaders.
        /// </summary>
        private void HeaderContextMenuItemUnchecked(object sender, RoutedEventArgs e)
        {
            var fieldMenu = sender as MenuItem;
            if(fieldMenu != null)
            {
                var header = fieldMenu.Header as LogHeader;
                if (header != null)
                {
                    header.IsVisible = false;
                }
            }
            SetListViewHeader();
        }

        private void HeaderContextMenuItemChecked(object sender, RoutedEventArgs e)
        {
            var fieldMenu = sender as MenuItem;
            if (fieldMenu != null)
            {
                var header = fieldMenu.Header as LogHeader;
                if(header != null)
                {
                    header.IsVisible = true;
                }
            }
            SetListViewHeader();
        }

        private void MenuExitClick(object sender, RoutedEventArgs e)
        {
            Application.Current.Shutdown();
        }

        private void MenuSettingsClick(object sender, RoutedEventArgs e)
        {
            ViewSettings();
        }

        private void MenuAboutClick(object sender, RoutedEventArgs e)
        {
            About();
        }

        private void MenuUsageClick(object sender, RoutedEventArgs e)
        {
            // Shown modally with this window as owner.
            var dlgDialog = new Usage(this);
            dlgDialog.ShowDialog();
        }

        /// <summary>
        /// Update the width of columns in logHeader from the actual width of the grid view columns.
        /// </summary>
        private void UpdateLogHeaderWidth()
        {
            //clear textBindingLst is to empty the result list of searchTxt
            textBindingLst.Clear();

            // Copies each column's rendered width into its LogHeader, rounded to a whole number.
            // Example: 120.6 becomes 121. Headers that are not LogHeaders, such as the severity
            // icon column, are skipped.
            GridViewColumnCollection curColumns = messagesGridView.Columns;

            foreach (var column in curColumns)
            {
                var header = column.Header as LogHeader;
                if (header != null)
                {
                    header.Width = System.Convert.ToUInt32(column.ActualWidth);
                }
            }
        }

        public void ScrollSelectedMessageIntoView()
        {
            logMessagesView.ScrollIntoView(logMessagesView.SelectedItem);
        }

        public void FocusOnMessagesView()
        {
            this.logMessagesView.Focus();
        }
    }
}
