/*
 * Draws one horizontal row per checked log file against a shared time axis and lets the user set a
 * time filter with three draggable sliders: start, current and end. Assigning SourceFiles compares
 * the checked files with those already shown, and GenerateTimeline then adds or removes rows,
 * computes the time window and the pixels-per-hour scale, and places the sliders. The
 * dependency-property callbacks push dates, window offsets and scale into the grid drawer and into
 * every row control. Slider property changes call TimeFilterChanged, which raises TimeChanged,
 * unless the static updateSuspended flag holds them back so a batch of changes raises one event.
 * Mouse, wheel and key handlers pan, zoom through UnitSize, drag sliders or draw a Ctrl-drag zoom
 * rectangle, and push the previous zoom onto a history stack for undo.
 */
using Rendario.Infra.LogReader;
using Rendario.Infra.LogViewer.Classes;
using Rendario.Infra.LogViewer.Interfaces;
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Rendario.Infra.LogViewer.Controls.Timeline
{
    public partial class TimeLine : UserControl, ITimelineInteraction
    {
        #region Fields
        /// <summary>
        /// Carries which slider started moving. OnSuspendAutoRefresh raises it with Start, End or
        /// Current when a slider drag begins, and with Unknown when a pan or a Ctrl press begins.
        /// </summary>
        public class SuspendRefreshEventArgs : EventArgs
        {
            public SuspendRefreshEventArgs(SliderEnum sliderThatMoved)
            {
                SliderThatMoved = sliderThatMoved;
            }

            public SliderEnum SliderThatMoved { get; private set; }
        }
        public bool DefaultTimeFilter { get; set; }
        /// <summary>
        /// True when the OS major version is 5. It selects the list-item highlight style and the
        /// row-height branch in GenerateTimeline.
        /// </summary>
        private bool IsWinXP => Environment.OSVersion.Version.Major == 5;
        /// <summary>
        /// Passed through to every TimeChanged event. Left mouse up and the Current menu item reset
        /// it to -1.
        /// </summary>
        public int CurrentIndex { get; set; }
        /// <summary>
        /// Holds the timeline bounds, the file bounds and the last slider times applied.
        /// TimeFilterChanged compares the slider properties against it to tell which slider moved.
        /// </summary>
        public TimelineDates Dates { get; set; }
        public double HeaderHeight { get; set; }
        public LogManager Manager { get; set; }

        /// <summary>
        /// Key of the header time control in timelines. Many methods index timelines[TimeAxis]
        /// directly, so they throw KeyNotFoundException until GenerateTimeline has added the
        /// header.
        /// </summary>
        public static readonly string TimeAxis = "timelineTime";
        /// <summary>
        /// Row controls keyed by log file name, plus the header under TimeAxis. Every control in it
        /// receives the window, date and scale updates from the dependency-property callbacks.
        /// </summary>
        public Dictionary<string, TimeLineControl> timelines = new Dictionary<string, TimeLineControl>();
        /// <summary>
        /// The checked files currently shown, bound as ItemsSource of the file list. A list index
        /// and a row position are paired by order, which TimelineItem_MouseEnter and
        /// SetCurrentFrame rely on.
        /// </summary>
        private readonly ObservableCollection<VirtualLogFile> sourceFiles = new ObservableCollection<VirtualLogFile>();
        private IEnumerable<VirtualLogFile> files = new List<VirtualLogFile>();
        /// <summary>
        /// The full provided collection. A file's index in it chooses the file's colour, so a file
        /// keeps its colour when other files are unchecked.
        /// </summary>
        private ObservableCollection<VirtualLogFile> allfiles = new ObservableCollection<VirtualLogFile>();
        private TimelineZoomer zoomer;
        /// <summary>
        /// The time span covered by 20 pixels at the current scale. It is written into each file
        /// before the file's ContinousIntervals are read.
        /// </summary>
        private TimeSpan granularity;
        private Canvas canvasGrid, canvasSliders;
        private List<Color> colors = new List<Color>();
        /// <summary>
        /// Holds (UnitSize, WindowStart) pairs. They are pushed before a pan, the first Ctrl-wheel
        /// zoom and a rectangle zoom, and MenuItem_UndoClick pops them.
        /// </summary>
        private HistoryStack historyStack = new HistoryStack();
        /// <summary>
        /// The control width minus the file list width, which is the horizontal pixel space the
        /// rows can show at once.
        /// </summary>
        public double timelineVisibleWidth;
        /// <summary>
        /// The horizontal offset given as WindowStart to rows added by AddFile. GenerateTimeline
        /// sets it when the timeline start moves earlier, so the same time stays at the left edge.
        /// </summary>
        private double wStart;
        /// <summary>
        /// moving is the slider being dragged. Slider_MouseDown sets it and SliderMoved clears it.
        /// </summary>
        private CustomSlider sliderStart, sliderEnd, sliderCurrent, moving;
        /// <summary>
        /// ctrl is set by a LeftCtrl press and enables zooming and the rectangle. wheelFirst lets
        /// only the first zoom of each Ctrl press push history. computeWindow lets the horizontal
        /// ScrollChanged handler recompute the window. isShownEntire marks that the whole file span
        /// fits the view. autorefresh pins SliderEnd to TimelineEnd when the timeline is rebuilt.
        /// </summary>
        private bool ctrl = false, shift = false, toolTipOpened = false, canDrawSliders = false, timelineInitialized = false, 
            autoscroll = false, autorefresh = false, wheelFirst = false, isShownEntire = false, computeWindow = false;
        private GridViewColumnHeader curSortCol = null;
        private SortAdorner curAdorner = null;
        private Point mousePosition, originalPosition, tooltipInitialPosition;
        private Rectangle frame;
        private TimelineFileGrid grid = new TimelineFileGrid();
        /// <summary>
        /// Cached copy of UnitSize. Zoom, SetEntireRange and FixZoomIfNecesarry change this field
        /// first and then assign it to the dependency property, whose setter clamps it.
        /// </summary>
        private double unitSize = 3.0; // UnitSize - width of 1 hour in pixels
        private GridViewColumnHeader currentSortColumn;
        private ListSortDirection currentSortDirection = ListSortDirection.Descending;
        /// <summary>
        /// Static, so shared by every TimeLine. Timeline_SizeChanged sets it, and
        /// FixZoomIfNecesarry reads it to choose the keep-the-window path and then clears it.
        /// </summary>
        private static bool resizing = false;
        /// <summary>
        /// Static. While it is true, the slider callbacks redraw their slider but skip
        /// TimeFilterChanged. Batch setters clear it before their last slider assignment, so
        /// TimeChanged is raised once.
        /// </summary>
        private static bool updateSuspended = false;

        /// <summary>
        /// Row height in pixels. logFilesView2_LayoutUpdated measures it from the list. It sizes
        /// new rows, slider lines and the hover frame, and the callback forwards it to the grid
        /// drawer.
        /// </summary>
        public static readonly DependencyProperty LineHeightProperty = DependencyProperty.Register("LineHeight", typeof(double), typeof(TimeLine), new UIPropertyMetadata(0.0, OnLineHeightChanged));
        public double LineHeight
        {
            get { return (double)GetValue(LineHeightProperty); }
            set { SetValue(LineHeightProperty, value); }
        }
        private static void OnLineHeightChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var tl = d as TimeLine;
            if (tl != null)
            {
                tl.grid.LineHeight = (double)e.NewValue;
            }
        }

        public static readonly DependencyProperty MinimumUnitWidthProperty = DependencyProperty.Register("MinimumUnitWidth", typeof(double), typeof(TimeLine), new UIPropertyMetadata(20.0, OnMinimumUnitWidthChanged));
        public double MinimumUnitWidth
        {
            get { return (double)GetValue(MinimumUnitWidthProperty); }
            set { SetValue(MinimumUnitWidthProperty, value); }
        }
        private static void OnMinimumUnitWidthChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var tl = d as TimeLine;
            if (tl != null)
            {
                tl.grid.MinimumUnitWidth = (double)e.NewValue;
            }
        }

        /// <summary>
        /// Pixels per hour of timeline. The default 5 is treated by ComputeUnitSizes as "not chosen
        /// yet" and replaced by NormalUnitSize.
        /// </summary>
        public static readonly DependencyProperty UnitSizeProperty = DependencyProperty.Register("UnitSize", typeof(double), typeof(TimeLine), new UIPropertyMetadata(5.0, OnUnitSizeChanged));
        public double UnitSize
        {
            get { return (double)GetValue(UnitSizeProperty); }
            // The setter clamps to [MinUnitSize, MaxUnitSize]; for example, with a maximum of 100
            // a value of 150 stores 100. When TimelineStart equals TimelineEnd it keeps the
            // current value. WPF raises the change callback only when the stored value actually
            // differs, which is why UpdateUnitSize() subtracts a tiny amount.
            set { SetValue(UnitSizeProperty, Dates.TimelineStart == Dates.TimelineEnd ? UnitSize : value > MaxUnitSize ? MaxUnitSize : value < MinUnitSize ? MinUnitSize : value); }
        }
        /// <summary>
        /// Any change of scale clears DefaultTimeFilter and then rebuilds every row's intervals,
        /// width and grid through UpdateUnitSize(double).
        /// </summary>
        private static void OnUnitSizeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var tl = d as TimeLine;
            if (tl != null)
            {
                tl.DefaultTimeFilter = false;
                tl.UpdateUnitSize((double)e.NewValue);
            }
        }

        /// <summary>
        /// Set to one tenth of NormalUnitSize by ComputeUnitSizes and on resize. Zoom will not step
        /// below it.
        /// </summary>
        public static readonly DependencyProperty MinUnitSizeProperty = DependencyProperty.Register("MinUnitSize", typeof(double), typeof(TimeLine), new UIPropertyMetadata(0.0));
        public double MinUnitSize
        {
            get { return (double)GetValue(MinUnitSizeProperty); }
            set { SetValue(MinUnitSizeProperty, value); }
        }
        /// <summary>
        /// ComputeUnitSizes derives it from a fixed pixel-width limit divided by the timeline span
        /// in hours.
        /// </summary>
        public static readonly DependencyProperty MaxUnitSizeProperty = DependencyProperty.Register("MaxUnitSize", typeof(double), typeof(TimeLine), new UIPropertyMetadata(100.0));
        public double MaxUnitSize
        {
            get { return (double)GetValue(MaxUnitSizeProperty); }
            set { SetValue(MaxUnitSizeProperty, value); }
        }
        /// <summary>
        /// The scale at which the whole timeline span exactly fills timelineVisibleWidth. Ctrl+0,
        /// Ctrl+Home and the normal-zoom menu item restore it.
        /// </summary>
        public static readonly DependencyProperty NormalUnitSizeProperty = DependencyProperty.Register("NormalUnitSize", typeof(double), typeof(TimeLine), new UIPropertyMetadata(100.0));
        public double NormalUnitSize
        {
            get { return (double)GetValue(NormalUnitSizeProperty); }
            set { SetValue(NormalUnitSizeProperty, value); }
        }

        /// <summary>
        /// Time at pixel 0 of the rows. Slider times become pixels as ConvertTimeToDistance(slider
        /// - StartDate), and pixels become times as StartDate + ConvertDistanceToTime(x).
        /// </summary>
        public static readonly DependencyProperty StartDateProperty = DependencyProperty.Register("StartDate", typeof(DateTime), typeof(TimeLine), new UIPropertyMetadata(DateTime.MinValue, OnStartDateChanged));
        public DateTime StartDate
        {
            get { return (DateTime)GetValue(StartDateProperty); }
            set { SetValue(StartDateProperty, value); }
        }
        /// <summary>
        /// Redraws the background grid only once the timeline is initialized, then pushes the new
        /// start to every row and to the header.
        /// </summary>
        private static void OnStartDateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var tl = d as TimeLine;
            if (tl != null)
            {
                tl.grid.StartDate = (DateTime)e.NewValue;
                if (tl.timelineInitialized)
                {
                    tl.grid.DrawTimeLineGrid(tl.canvasGrid, Math.Max(tl.DesiredSize.Height, tl.timeLines.ActualHeight));
                }
                foreach (var timeline in tl.timelines)
                {
                    timeline.Value.TimelineStart = (DateTime)e.NewValue;
                }
            }
        }

        public static readonly DependencyProperty EndDateProperty = DependencyProperty.Register("EndDate", typeof(DateTime), typeof(TimeLine), new UIPropertyMetadata(DateTime.MinValue, OnEndDateChanged));
        public DateTime EndDate
        {
            get { return (DateTime)GetValue(EndDateProperty); }
            set { SetValue(EndDateProperty, value); }
        }
        private static void OnEndDateChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var tl = d as TimeLine;
            if (tl != null)
            {
                tl.grid.EndDate = (DateTime)e.NewValue;
                if (tl.timelineInitialized)
                {
                    tl.grid.DrawTimeLineGrid(tl.canvasGrid, Math.Max(tl.DesiredSize.Height, tl.timeLines.ActualHeight));
                }
                foreach (var timeline in tl.timelines)
                {
                    timeline.Value.TimelineEnd = (DateTime)e.NewValue;
                }
            }
        }

        /// <summary>
        /// Pixel offset of the visible window's left edge, rounded to a whole pixel by the setter.
        /// </summary>
        public static readonly DependencyProperty WindowStartProperty = DependencyProperty.Register("WindowStart", typeof(double), typeof(TimeLine), new UIPropertyMetadata(0.0, OnWindowStartChanged));
        public double WindowStart
        {
            get { return (double)GetValue(WindowStartProperty); }
            set { SetValue(WindowStartProperty, Math.Round(value, 0)); }
        }
        /// <summary>
        /// The callback resizes the start and end slider lines, pushes the value to every row,
        /// redraws the grid and the header background, and moves the hover frame.
        /// </summary>
        private static void OnWindowStartChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                var tl = d as TimeLine;
                if (tl != null)
                {
                    tl.grid.WindowStart = (double)e.NewValue;
                    tl.sliderStart.Resize((double)e.NewValue);
                    // This reads the current WindowEnd, which is why several callers assign
                    // WindowEnd before WindowStart: the end slider then sees the new value.
                    tl.sliderEnd.Resize(tl.WindowEnd);

                    foreach (var timeline in tl.timelines)
                    {
                        timeline.Value.WindowStart = (double)e.NewValue;
                    }
                    if (tl.timelineInitialized)
                    {
                        tl.grid.DrawTimeLineGrid(tl.canvasGrid, Math.Max(tl.DesiredSize.Height, tl.timeLines.ActualHeight));
                    }
                    // Any exception here, such as the sliders still being null before they are
                    // drawn or the TimeAxis entry being absent, abandons the rest of this update.
                    tl.timelines[TimeAxis].DrawTimeGrid = true;
                    tl.timelines[TimeAxis].DrawBackGround();
                    Canvas.SetLeft(tl.frame, (double)e.NewValue);
                }
            }
            catch (Exception)
            {
                // Do not update 
            }
        }

        /// <summary>
        /// Only forwarded to the grid drawer and the rows. Redrawing happens in the WindowStart
        /// callback, so callers that move both set WindowStart last.
        /// </summary>
        public static readonly DependencyProperty WindowEndProperty = DependencyProperty.Register("WindowEnd", typeof(double), typeof(TimeLine), new UIPropertyMetadata(0.0, OnWindowEndChanged));
        public double WindowEnd
        {
            get { return (double)GetValue(WindowEndProperty); }
            set { SetValue(WindowEndProperty, Math.Round(value, 0)); }
        }
        private static void OnWindowEndChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var tl = d as TimeLine;
            if (tl != null)
            {
                tl.grid.WindowEnd = (double)e.NewValue;
                foreach (var timeline in tl.timelines)
                {
                    timeline.Value.WindowEnd = (double)e.NewValue;
                }
            }
        }

        public static readonly DependencyProperty SliderStartProperty = DependencyProperty.Register("SliderStart", typeof(DateTime), typeof(TimeLine), new UIPropertyMetadata(DateTime.MinValue, OnSliderStartChanged));
        public DateTime SliderStart
        {
            get { return (DateTime)GetValue(SliderStartProperty); }
            set { SetValue(SliderStartProperty, value); }
        }
        /// <summary>
        /// Repositions or creates the start slider, then applies the filter unless a batch update
        /// has suspended it.
        /// </summary>
        private static void OnSliderStartChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var tl = d as TimeLine;
            if (tl != null)
            {
                tl.DrawSlider(SliderEnum.Start);
                if (!updateSuspended)
                {
                    tl.TimeFilterChanged();
                }
            }
        }

        public static readonly DependencyProperty SliderEndProperty = DependencyProperty.Register("SliderEnd", typeof(DateTime), typeof(TimeLine), new UIPropertyMetadata(DateTime.MinValue, OnSliderEndChanged));
        public DateTime SliderEnd
        {
            get { return (DateTime)GetValue(SliderEndProperty); }
            set { SetValue(SliderEndProperty, value); }
        }
        private static void OnSliderEndChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var tl = d as TimeLine;
            if (tl != null)
            {
                tl.DrawSlider(SliderEnum.End);
                // A new end at or before DateTime.Now raises CancelAutoRefresh. A future end, such
                // as DateTime.MaxValue from SetFromNowRange, does not.
                if((DateTime)e.NewValue <= DateTime.Now)
                {
                    tl.OnCancelAutoRefresh();
                }
                if (!updateSuspended)
                {
                    tl.TimeFilterChanged();
                }
            }
        }

        public static readonly DependencyProperty SliderCurrentProperty = DependencyProperty.Register("SliderCurrent", typeof(DateTime), typeof(TimeLine), new UIPropertyMetadata(DateTime.MinValue, OnSliderCurrentChanged));
        public DateTime SliderCurrent
        {
            get { return (DateTime)GetValue(SliderCurrentProperty); }
            set { SetValue(SliderCurrentProperty, value); }
        }
        private static void OnSliderCurrentChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var tl = d as TimeLine;
            if (tl != null)
            {
                // Skips everything when the time is unchanged.
                if (((DateTime)e.NewValue) != ((DateTime)e.OldValue))
                {
                    tl.DrawSlider(SliderEnum.Current);
                    if (!updateSuspended)
                    {
                        tl.TimeFilterChanged();
                        if(tl.sliderCurrent != null)
                        {
                            // True when the current slider's pixel lies strictly inside the
                            // visible range [HorizontalOffset, HorizontalOffset + visible width].
                            bool move = tl.timelineHorizontalScroll.HorizontalOffset < tl.sliderCurrent.GetLeftPosition() && tl.timelineHorizontalScroll.HorizontalOffset + tl.timelineVisibleWidth > tl.sliderCurrent.GetLeftPosition();
                            // With AutoMove, an off-screen current slider is centred in the view.
                            // For example, with offset 1000, width 800 and the slider at 2000, the
                            // view scrolls to 1600, WindowEnd becomes 2400 and WindowStart becomes
                            // 1600.
                            if(tl.AutoMove && !move)
                            {
                                tl.UpdateUnitSize();
                                tl.timelineHorizontalScroll.ScrollToHorizontalOffset(tl.sliderCurrent.GetLeftPosition() - tl.timelineVisibleWidth / 2);
                                tl.WindowEnd = tl.sliderCurrent.GetLeftPosition() + tl.timelineVisibleWidth / 2;
                                tl.WindowStart = tl.sliderCurrent.GetLeftPosition() - tl.timelineVisibleWidth / 2;
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// LastPeriod and LastPeriodValue are passed together to Helpers.ParseDateTimeOffset by
        /// SetLastPeriodRange to get the period length.
        /// </summary>
        public static DependencyProperty LastPeriodProperty = DependencyProperty.Register("LastPeriod", typeof(string), typeof(TimeLine), new UIPropertyMetadata("0"));
        public string LastPeriod
        {
            get { return (string)GetValue(LastPeriodProperty); }
            set { SetValue(LastPeriodProperty, value); }
        }

        public static DependencyProperty LastPeriodValueProperty = DependencyProperty.Register("LastPeriodValue", typeof(string), typeof(TimeLine), new UIPropertyMetadata("0"));
        public string LastPeriodValue
        {
            get { return (string)GetValue(LastPeriodValueProperty); }
            set { SetValue(LastPeriodValueProperty, value); }
        }

        /// <summary>
        /// The OffsetForward and OffsetBackward pairs below are parsed the same way by
        /// SetAtPosition into the spans after and before AtPosition.
        /// </summary>
        public static DependencyProperty OffsetForwardProperty = DependencyProperty.Register("OffsetForward", typeof(string), typeof(TimeLine), new UIPropertyMetadata("0"));
        public string OffsetForward
        {
            get { return (string)GetValue(OffsetForwardProperty); }
            set { SetValue(OffsetForwardProperty, value); }
        }

        public static DependencyProperty OffsetForwardValueProperty = DependencyProperty.Register("OffsetForwardValue", typeof(string), typeof(TimeLine), new UIPropertyMetadata("0"));
        public string OffsetForwardValue
        {
            get { return (string)GetValue(OffsetForwardValueProperty); }
            set { SetValue(OffsetForwardValueProperty, value); }
        }

        public static DependencyProperty OffsetBackwardProperty = DependencyProperty.Register("OffsetBackward", typeof(string), typeof(TimeLine), new UIPropertyMetadata("0"));
        public string OffsetBackward
        {
            get { return (string)GetValue(OffsetBackwardProperty); }
            set { SetValue(OffsetBackwardProperty, value); }
        }

        public static DependencyProperty OffsetBackwardValueProperty = DependencyProperty.Register("OffsetBackwardValue", typeof(string), typeof(TimeLine), new UIPropertyMetadata("0"));
        public string OffsetBackwardValue
        {
            get { return (string)GetValue(OffsetBackwardValueProperty); }
            set { SetValue(OffsetBackwardValueProperty, value); }
        }

        /// <summary>
        /// Centre time used by SetAtPosition. DateTime.MinValue means it is not set, and
        /// SetAtPosition then does nothing.
        /// </summary>
        public static DependencyProperty AtPositionProperty = DependencyProperty.Register("AtPosition", typeof(DateTime), typeof(TimeLine), new UIPropertyMetadata(DateTime.MinValue));
        public DateTime AtPosition
        {
            get { return (DateTime)GetValue(AtPositionProperty); }
            set { SetValue(AtPositionProperty, value); }
        }

        /// <summary>
        /// When true, a current-slider change that lands off-screen recentres the view. Together
        /// with autoscroll it also pins or scrolls to the end in Autoscroll and SplitFilesChanged.
        /// </summary>
        public static DependencyProperty AutoMoveProperty = DependencyProperty.Register("AutoMove", typeof(bool), typeof(TimeLine), new UIPropertyMetadata(false));
        public bool AutoMove
        {
            get { return (bool)GetValue(AutoMoveProperty); }
            set { SetValue(AutoMoveProperty, value); }
        }

        /// <summary>
        /// Enables SetFromNowRange, and makes TimeFilterChanged always ask listeners to update
        /// filters.
        /// </summary>
        public static DependencyProperty OnlineProperty = DependencyProperty.Register("Online", typeof(bool), typeof(TimeLine), new UIPropertyMetadata(false));
        public bool Online
        {
            get { return (bool)GetValue(OnlineProperty); }
            set { SetValue(OnlineProperty, value); }
        }

        public ObservableCollection<VirtualLogFile> SourceFiles
        {
            // The getter returns only the checked files that are shown, not the collection last
            // assigned.
            get { return sourceFiles; }
            set
            {
                // The setter stores the whole collection for colour indexing, takes its checked
                // files, and rebuilds only if the two sets differ in either direction. For
                // example, with shown {A,B}, checked {A,B} causes no rebuild, and checked {A,C}
                // makes both Except results non-empty, so the timeline is rebuilt.
                allfiles = value;
                IEnumerable<VirtualLogFile> selectedProvided = value.Where(x => x.IsChecked);
                if (selectedProvided.Except(sourceFiles).Count() > 0 || sourceFiles.Except(selectedProvided).Count() > 0)
                {
                    // files keeps the deferred Where query, so GenerateTimeline re-reads IsChecked
                    // when it enumerates it.
                    files = selectedProvided;
                    GenerateTimeline();
                }
            }
        }

        #endregion
        #region Public Methods
        /// <summary>
        /// Retrieves the list of the selected Virtual logfiles (multi-selectable)
        /// </summary>
        public IList<VirtualLogFile> GetSelectedVirtualLogFiles()
        {
            return logFilesView2.SelectedItems.Cast<VirtualLogFile>().ToList();
        }
        /// <summary>
        /// Indicates if any of the Virtual files are selected as subset (option on toolbar)
        /// </summary>
        public bool HasSelectedVirtualLogFiles()
        {
            return logFilesView2.SelectedItems.Count != 0;
        }
        /// <summary>
        /// Header and rows share the same pan, zoom and slider mouse handlers. A wheel over the
        /// horizontal scroll viewer zooms, and a wheel over the main grid scrolls rows.
        /// </summary>
        public TimeLine()
        {
            InitializeComponent();
            Dates = new TimelineDates();
            DefaultTimeFilter = true;
            timelineTime.MouseEnter += TimeLine_MouseEnter;
            timelineTime.MouseLeave += TimeLine_MouseLeave;
            timelineTime.MouseMove += TimeLine_MouseMove;
            timelineTime.MouseLeftButtonUp += TimeLine_MouseLeftButtonUp;
            timelineTime.MouseLeftButtonDown += TimeLine_MouseLeftButtonDown;
            timelineTime.MouseRightButtonUp += TimeLine_MouseRightButtonUp;
            timelineTime.MouseRightButtonDown += TimeLine_MouseRightButtonDown;
            timelineVerticalScroll.MouseEnter += TimeLine_MouseEnter;
            timelineVerticalScroll.MouseLeave += TimeLine_MouseLeave;
            timeLines.MouseMove += TimeLine_MouseMove;
            timeLines.MouseLeftButtonUp += TimeLine_MouseLeftButtonUp;
            timeLines.MouseLeftButtonDown += TimeLine_MouseLeftButtonDown;
            timeLines.MouseRightButtonUp += TimeLine_MouseRightButtonUp;
            timeLines.MouseRightButtonDown += TimeLine_MouseRightButtonDown;
            timelineHorizontalScroll.PreviewMouseWheel += timelineVerticalScroll_PreviewMouseWheel;
            PreviewKeyDown += TimeLine_KeyDown;
            PreviewKeyUp += TimeLine_KeyUp;
            mainGrid.PreviewMouseWheel += TimelineGrid_PreviewMouseWheel;
            // The undo menu item binds to the history stack, and the set-at and from-now items
            // bind to this control's properties.
            miUndo.DataContext = historyStack;
            miSetAt.DataContext = this;
            miFromNow.DataContext = this;

            // Fills the palette that Helpers.PickBrush indexes by a file's position in allfiles.
            Helpers.CreateColors(ref colors);

            // Every grid line level, from seconds to years, is given the same opaque grey brush.
            grid.SecondsLineBrush = new SolidColorBrush { Color = new Color { R = 80, G = 80, B = 80, A = 255 } };
            grid.MinuteLineBrush = new SolidColorBrush { Color = new Color { R = 80, G = 80, B = 80, A = 255 } };
            grid.HourLineBrush = new SolidColorBrush { Color = new Color { R = 80, G = 80, B = 80, A = 255 } };
            grid.DayLineBrush = new SolidColorBrush { Color = new Color { R = 80, G = 80, B = 80, A = 255 } };
            grid.MonthLineBrush = new SolidColorBrush { Color = new Color { R = 80, G = 80, B = 80, A = 255 } };
            grid.YearLineBrush = new SolidColorBrush { Color = new Color { R = 80, G = 80, B = 80, A = 255 } };
        }

        public event EventHandler<TimeEventArgs> TimeChanged;
        public event EventHandler<LogFileEventArgs> LogFileClicked;
        public event EventHandler ResetPeriod;
        public event EventHandler CancelAutoRefresh;
        public event EventHandler<SuspendRefreshEventArgs> SuspendRefresh;
        public event EventHandler ResumeRefresh;
        /// <summary>
        /// Raised by TimeFilterChanged with the three slider times. updateFilters is false when the
        /// change only widened the filter beyond data it was already beyond.
        /// </summary>
        public void OnTimeChanged(DateTime beginning, DateTime end, DateTime current, bool updateFilters, int index)
        {
            if (TimeChanged != null)
            {
                TimeChanged(this, new TimeEventArgs(beginning, end, current, updateFilters, index));
            }
        }
        public void OnLogFilesClicked(List<VirtualLogFile> logFiles)
        {
            if (LogFileClicked != null)
            {
                LogFileClicked(this, new LogFileEventArgs(logFiles));
            }
        }
        public void OnResetPeriod()
        {
            if (ResetPeriod != null)
            {
                ResetPeriod(this, new EventArgs());
            }
        }
        /// <summary>
        /// ResumeRefresh is raised on left mouse up, on LeftCtrl release and from Autoscroll.
        /// Suspends come from a pan, a Ctrl press or a slider drag.
        /// </summary>
        private void OnResumeAutoRefresh()
        {
            if (ResumeRefresh != null)
            {
                ResumeRefresh(this, new EventArgs());
            }
        }
        private void OnSuspendAutoRefresh(SliderEnum slider)
        {
            if (SuspendRefresh != null)
            {
                SuspendRefresh(this, new SuspendRefreshEventArgs(slider));
            }
        }
        private void OnCancelAutoRefresh()
        {
            if (CancelAutoRefresh != null)
            {
                CancelAutoRefresh(this, new EventArgs());
            }
        }

        /// <summary>
        /// Reconciles the shown rows with the checked files, recomputes the time window and scale,
        /// then sets dates and sliders in an order that lets the dependency-property callbacks
        /// redraw once timelineInitialized is true.
        /// </summary>
        private void GenerateTimeline()
        {
            // removed holds shown files that are no longer checked, and added holds checked files
            // that are not shown yet.
            var removed = sourceFiles.Except(files.Where(x => x.IsChecked)).ToList();
            var added = files.Where(x => x.IsChecked).Except(sourceFiles).ToList();
            // Except is deferred, so remaining is enumerated in the loop further down, after the
            // additions, and also covers the newly added files.
            var remaining = sourceFiles.Except(removed);
            foreach (var rem in removed)
            {
                // A removed file's row leaves the panel, the shown list and the dictionary, all
                // keyed by its file name.
                timeLines.Children.Remove(timelines[rem.LogFile.FileName]);
                sourceFiles.Remove(rem);
                timelines.Remove(rem.LogFile.FileName);
            }
            foreach (var add in added)
            {
                sourceFiles.Add(add);
            }
            logFilesView2.ItemsSource = sourceFiles;
            logFilesView2.UpdateLayout();
            // Forces a full grid redraw. Clearing timelineInitialized makes the StartDate, EndDate
            // and WindowStart callbacks skip grid drawing until the rows are rebuilt.
            grid.DrawnOnce = false;
            timelineInitialized = false;

            if (sourceFiles.Count > 0)
            {
                // Captured now because assigning UnitSize in AddFile and UpdateUnitSize clears
                // DefaultTimeFilter through the callback.
                var defaultTimeFilter = DefaultTimeFilter;
                // When every shown file is new, the old grid and slider canvases are removed, the
                // grid, slider canvas and frame are created afresh and the old slider objects are
                // dropped, so they are rebuilt on the new canvas.
                if (added.Count == sourceFiles.Count)
                {
                    timeLines.Children.Clear();
                    InitializeCanvas();
                }
                // The old timeline start and the time at the old window's left edge, used below to
                // keep the same time in view when the timeline grows to the left.
                var oldTimelineStart = Dates.TimelineStart;
                var oldStart = ConvertDistanceToTime(WindowStart);
                // ComputeTimeWindow must run first, because ComputeUnitSizes divides by the new
                // timeline span.
                ComputeTimeWindow();
                ComputeUnitSizes();
                // The first shown file's filter decides the slider reset. An empty filter snaps
                // the sliders to the file bounds. Otherwise the sliders are kept and only moved to
                // the file bounds when they fall on or outside the timeline.
                var filter = Manager.FilterSpec[sourceFiles.First().LogFile];
                if (filter.IsEmptyFilter)
                {
                    Dates.SliderStart = Dates.FirstFileStart;
                    Dates.SliderEnd = Dates.LastFileEnd;
                    // Keeps the current slider if it lies strictly between start and end,
                    // otherwise uses their midpoint.
                    Dates.SliderCurrent = ComputeCurrentIfRequired(Dates);
                }
                else
                {
                    if (Dates.SliderStart <= Dates.TimelineStart || Dates.SliderStart >= Dates.TimelineEnd)
                    {
                        Dates.SliderStart = Dates.FirstFileStart;
                    }

                    if (Dates.SliderEnd >= Dates.TimelineEnd || Dates.SliderEnd <= Dates.TimelineStart)
                    {
                        Dates.SliderEnd = Dates.LastFileEnd;
                    }
                }

                // Applies only when the user has left the default filter and a previous timeline
                // existed (DateTime.MaxValue marks none). For example, with an old start of 10:00,
                // a new start of 09:00 and an old window edge 2 h after 10:00, the view scrolls to
                // the pixel of 3 h; at 100 px/h that is 300 px.
                if (!DefaultTimeFilter && oldTimelineStart != DateTime.MaxValue)
                {
                    if (Dates.TimelineStart < oldTimelineStart)
                    {
                        wStart = ConvertTimeToDistance(oldTimelineStart - Dates.TimelineStart + oldStart);
                        timelineHorizontalScroll.ScrollToHorizontalOffset(wStart);
                        timelineHorizontalScroll.UpdateLayout();
                        // Reads the offset back because the ScrollViewer clamps it to its extent.
                        wStart = timelineHorizontalScroll.HorizontalOffset;
                    }
                }

                // DrawSlider does nothing until canDrawSliders is set below. On the first build,
                // the sliders are instead created when SliderStart, SliderEnd and SliderCurrent
                // are assigned.
                DrawSliders();

                // The header is created once. After that only its dates are refreshed.
                if(!timelines.ContainsKey(TimeAxis))
                {
                    AddTimeline(TimeAxis, Dates);
                }
                else
                {
                    var time = timelines[TimeAxis];
                    time.TimelineStart = Dates.TimelineStart;
                    time.TimelineEnd = Dates.TimelineEnd;
                    time.LastFileEnd = Dates.LastFileEnd;
                }

                double totalHeights = 0;
                int intCount = 0;
                // A second argument of 0 means the current UnitSize. For example, at 10 px/h, 20
                // px gives a granularity of 2 hours.
                granularity = ConvertDistanceToTime(20, 0);

                if (IsWinXP)
                {
                    foreach (var file1 in added)
                    {
                        AddFile(file1, allfiles.IndexOf(file1), Dates, LineHeight);
                    }
                }
                else
                {
                    // Each new row's height is corrected so the rounded running total follows the
                    // real running total. With LineHeight 20.4, the heights are 20.4, then 21.4
                    // (40 against round(40.8)=41), then 20.4 (61 against 61).
                    foreach (var item in added)
                    {
                        totalHeights += LineHeight;
                        intCount += (int)Math.Round(LineHeight, 0);
                        var difference = intCount - (int)Math.Round(totalHeights, 0);
                        intCount -= difference;
                        AddFile(item, allfiles.IndexOf(item), Dates, LineHeight - difference);
                    }
                }
                // Refreshes bounds on every row other than those just removed, so old rows match
                // the recomputed window.
                foreach (var item in remaining)
                {
                    TimeLineControl tc = timelines[item.LogFile.FileName];
                    tc.TimelineStart = Dates.TimelineStart;
                    tc.TimelineEnd = Dates.TimelineEnd;
                    tc.LastFileEnd = Dates.LastFileEnd;
                }

                // Tells the grid drawer how many children the rows panel now has.
                grid.ChildrenCount = timeLines.Children.Count;
                canDrawSliders = true;
                // Setting these fires the date callbacks, which now redraw the grid because
                // timelineInitialized is still false only for the grid guard below.
                StartDate = Dates.TimelineStart;
                EndDate = Dates.TimelineEnd;
                // With an empty filter, start and end sit 15 px, measured at NormalUnitSize,
                // outside the file bounds; at 30 px/h that is 30 minutes. autorefresh pins the end
                // to the timeline end instead.
                if (filter.IsEmptyFilter)
                {
                    SliderStart = Dates.SliderStart - ConvertDistanceToTime(15, NormalUnitSize);
                    SliderEnd = autorefresh ? Dates.TimelineEnd : Dates.SliderEnd + ConvertDistanceToTime(15, NormalUnitSize);
                    SliderCurrent = Dates.SliderCurrent;
                }
                else
                {
                    SliderStart = Dates.SliderStart;
                    SliderEnd = autorefresh ? Dates.TimelineEnd : Dates.SliderEnd;
                    SliderCurrent = Dates.SliderCurrent;
                }

                // Set before UpdateUnitSize so that its grid and header redraw are not skipped.
                timelineInitialized = true;

                UpdateUnitSize();
                TimeFilterChanged();
                // Re-applies the active sort so newly added rows follow the list's order.
                if (currentSortColumn != null)
                {
                    SortTimeline(currentSortDirection, currentSortColumn.Content.ToString());
                }
                // If the default filter was in force on entry, the whole range is shown, and the
                // flag that the zoom callbacks cleared is restored.
                if (defaultTimeFilter)
                {
                    SetEntireRange();
                    DefaultTimeFilter = true;
                }
            }
            else
            {
                // With no checked files everything is cleared. TimelineStart = DateTime.MaxValue
                // marks "no previous timeline" for the check made on the next build.
                timeLines.Children.Clear();
                timelines.Clear();
                timelineTime.Children.Clear();
                sourceFiles.Clear();
                Dates.TimelineStart = DateTime.MaxValue;
            }
        }

        private void AddFile(VirtualLogFile file, int fileIndex, TimelineDates dates, double height)
        {
            // Pushes the cached scale through the clamping setter, which also triggers a full row
            // refresh when the value changes.
            UnitSize = unitSize;
            // Sets the file's granularity so that ContinousIntervals, read in the initializer
            // below, reflect the current scale.
            var items = GenerateItems(file, granularity);

            TimelineFileControl tl1 = new TimelineFileControl
            {
                LogFile = file,
                MinimumWidth = 20,
                Name = Helpers.CreateFilename(file.LogFile.FileName),
                TimelineEnd = dates.TimelineEnd,
                TimelineStart = dates.TimelineStart,
                Height = height,
                Background = Brushes.Transparent,
                Items = file.ContinousIntervals,
                HorizontalAlignment = HorizontalAlignment.Left,
                DrawTimeGrid = false,
                MinimumUnitWidth = 50,
                ColorBrush = Helpers.PickBrush(fileIndex, ref colors),
                UnitSize = unitSize,
                WindowStart = 0,
                WindowEnd = timelineVisibleWidth,
                Usage = file.Usage,
                LastFileEnd = dates.LastFileEnd
            };

            tl1.MouseEnter += TimelineItem_MouseEnter;
            tl1.MouseLeave += TimelineItem_MouseLeave;

            // New rows also move the shared window to wStart, and WindowEnd follows one visible
            // width later.
            WindowStart = wStart;
            WindowEnd = WindowStart + timelineVisibleWidth;
            MinimumUnitWidth = 50;
            StartDate = dates.TimelineStart;

            timeLines.AddTimeline(tl1);
            // Keyed by file name, so a second file with the same name makes Dictionary.Add throw.
            timelines.Add(file.LogFile.FileName, tl1);
        }

        /// <summary>
        /// Builds the header control that draws the time scale, given a single zero-length interval
        /// at the timeline end. GenerateTimeline calls it only when TimeAxis is not present yet,
        /// because Add would otherwise throw.
        /// </summary>
        private void AddTimeline(string name, TimelineDates dates)
        {
            var tlz = new List<Tuple<DateTime, DateTime>>()
            {
                new Tuple<DateTime, DateTime>(dates.TimelineEnd, dates.TimelineEnd)
            };
            TimelineTimeControl tl = new TimelineTimeControl
            {
                Name = name,
                TimelineEnd = dates.TimelineEnd,
                TimelineStart = dates.TimelineStart,
                Height = HeaderHeight - 1,
                Background = Brushes.GhostWhite,
                Items = tlz,
                HorizontalAlignment = HorizontalAlignment.Left,
                MinimumWidth = 0,
                DrawTimeGrid = true,
                MinimumUnitWidth = 25,
                UnitSize = unitSize,
                ToolTip = "From " + dates.TimelineStart + " to " + dates.TimelineEnd,
                WindowStart = 0,
                WindowEnd = timelineVisibleWidth,
                LastFileEnd = dates.LastFileEnd
            };
            timelineTime.Children.Add(tl);
            timelines.Add(name, tl);
        }
        /// <summary>
        /// Recreates the grid canvas, the slider canvas, the zoom rectangle helper and the hover
        /// frame after GenerateTimeline has cleared the rows panel.
        /// </summary>
        private void InitializeCanvas()
        {
            canvasGrid = new Canvas()
            {
                Focusable = true,
                Background = Brushes.GhostWhite
            };
            canvasSliders = new Canvas()
            {
                Focusable = true,
                Background = Brushes.Transparent,
            };
            Background = Brushes.GhostWhite;
            // Elsewhere, child 0 of timeLines is treated as the grid canvas, the last child as the
            // slider canvas, and the children in between as rows (see DrawSlider, SortTimeline and
            // ZoomerStart).
            timeLines.Children.Add(canvasGrid);
            timeLines.Children.Add(canvasSliders);
            zoomer = new TimelineZoomer(canvasSliders);
            frame = new Rectangle()
            {
                Stroke = Brushes.Black,
                StrokeThickness = 1.0,
                RadiusX = 2.0,
                RadiusY = 2.0,
            };
            canvasGrid.Children.Add(frame);
            // Dropping the old sliders makes DrawSlider create new lines on the new canvas.
            sliderCurrent = null;
            sliderStart = null;
            sliderEnd = null;
        }
        /// <summary>
        /// Derives MaxUnitSize, NormalUnitSize and MinUnitSize from the timeline span, then chooses
        /// the working scale. For example, a 26 h span on 780 px gives Normal 30, Min 3 and, for
        /// 100 h, Max 78000.
        /// </summary>
        public void ComputeUnitSizes()
        {
            const int maxWidthLimitInPixels = 7800000;

            MaxUnitSize = maxWidthLimitInPixels / (Dates.TimelineEnd - Dates.TimelineStart).TotalHours;
            // A zero-length span divides to infinity, so fixed fallbacks are used instead.
            if (double.IsInfinity(MaxUnitSize))
            {
                MaxUnitSize = 10;
            }
            timelineVisibleWidth = ActualWidth - logFilesView2.ActualWidth;
            NormalUnitSize = timelineVisibleWidth / (Dates.TimelineEnd - Dates.TimelineStart).TotalHours;
            if (double.IsInfinity(NormalUnitSize))
            {
                NormalUnitSize = 1;
            }
            MinUnitSize = NormalUnitSize / 10;


            // The UnitSize default of 5, or an infinite value, means no zoom has been chosen yet,
            // so the fit-to-width scale is used. Otherwise UnitSize is clamped to the new bounds.
            if (UnitSize == 5 || double.IsInfinity(UnitSize))
            {
                unitSize = NormalUnitSize;
            }
            else if (UnitSize > MaxUnitSize)
            {
                unitSize = MaxUnitSize;
            }
            else if (UnitSize < MinUnitSize)
            {
                unitSize = MinUnitSize;
            }
            else
            {
                unitSize = UnitSize;
            }
        }
        /// <summary>
        /// Sets the file bounds and a padded timeline from the minimum and maximum message times of
        /// shown files that have messages. Nothing happens when no shown file is checked.
        /// </summary>
        public void ComputeTimeWindow()
        {
            if (sourceFiles.Count(x => x.IsChecked) > 0)
            {
                DateTime minDateTime = DateTime.MaxValue;
                DateTime maxDateTime = DateTime.MinValue;

                foreach (var file in sourceFiles.Where(x => x.LogFile.NumOfMessages > 0))
                {
                    if (file.LogFile.MinDateTime < minDateTime)
                    {
                        minDateTime = file.LogFile.MinDateTime;
                    }
                    if (file.LogFile.MaxDateTime > maxDateTime)
                    {
                        maxDateTime = file.LogFile.MaxDateTime;
                    }
                }
                long temp = 0;
                try
                {
                    // The padding is one twentieth of the span on each side, converted from ms to
                    // ticks with ×10000. For example, 10:00–12:00 gives 6 min, so the timeline
                    // runs 09:54–12:06, and the file bounds get 1 s of padding.
                    temp = (long)((maxDateTime - minDateTime).TotalMilliseconds / 20);
                    Dates.FirstFileStart = minDateTime.AddSeconds(-1);
                    Dates.LastFileEnd = maxDateTime.AddSeconds(1);
                    Dates.TimelineStart = minDateTime.Add(new TimeSpan(-temp * 10000));
                    Dates.TimelineEnd = maxDateTime.Add(new TimeSpan(temp * 10000));
                }
                catch (Exception)
                {
                    // Reached when the padded dates overflow. For example, when no shown file has
                    // messages, min stays DateTime.MaxValue and adding the padding throws. The
                    // fallback lays out 30 hours from the first file's MinDateTime and puts all
                    // sliders at its start.
                    Dates.FirstFileStart = sourceFiles[0].LogFile.MinDateTime.Add(new TimeSpan(10, 0, 0));
                    Dates.LastFileEnd = sourceFiles[0].LogFile.MinDateTime.Add(new TimeSpan(20, 0, 0));
                    Dates.TimelineStart = sourceFiles[0].LogFile.MinDateTime;
                    Dates.TimelineEnd = sourceFiles[0].LogFile.MinDateTime.Add(new TimeSpan(30, 0, 0));
                    Dates.SliderStart = sourceFiles[0].LogFile.MinDateTime;
                    Dates.SliderCurrent = sourceFiles[0].LogFile.MinDateTime;
                    Dates.SliderEnd = sourceFiles[0].LogFile.MinDateTime;
                }
                // These assignments push the new bounds to every row through the date callbacks,
                // and each row also gets the new LastFileEnd.
                EndDate = Dates.TimelineEnd;
                StartDate = Dates.TimelineStart;
                foreach (var item in timelines.Values)
                {
                    item.LastFileEnd = Dates.LastFileEnd;
                }
            }
        }

        private void RemoveFile(string fileName)
        {
            timeLines.Children.Remove(timelines[fileName]);
            timelines.Remove(fileName);
        }
        /// <summary>
        /// Stores the granularity on the file and returns the file's intervals. A null file yields
        /// an empty list.
        /// </summary>
        private List<Tuple<DateTime, DateTime>> GenerateItems(VirtualLogFile file, TimeSpan granularity)
        {
            if (file != null)
            {
                file.Granularity = granularity;
                return file.ContinousIntervals;
            }
            return new List<Tuple<DateTime, DateTime>>();
        }
        #endregion
        #region Event handlers

        /// <summary>
        /// The cursor doubles as the interaction state. With Ctrl held, a black zoom rectangle
        /// starts. The grab cursor starts a pan, which suspends refresh, saves the zoom for undo
        /// and captures the mouse. SizeWE, shown over a slider, only captures so a slider drag
        /// continues outside the rows.
        /// </summary>
        private void TimeLine_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (ctrl)
            {
                ZoomerStart(Colors.Black);
            }
            else if (Cursor == Helpers.CursorGrab)
            {
                OnSuspendAutoRefresh(SliderEnum.Unknown);
                historyStack.Push(UnitSize, WindowStart);
                timeLines.CaptureMouse();
                Cursor = Helpers.CursorGrabbed;
                originalPosition = e.GetPosition(timeLines);
            }
            else if (Cursor == Cursors.SizeWE)
            {
                timeLines.CaptureMouse();
            }
        }

        /// <summary>
        /// Leaving the area ends any slider drag by committing its time through SliderMoved.
        /// </summary>
        private void TimeLine_MouseLeave(object sender, MouseEventArgs e)
        {
            if (Cursor != Helpers.CursorGrabbed)
            {
                Cursor = Cursors.Arrow;
            }
            SliderMoved();
        }

        private void TimeLine_MouseEnter(object sender, MouseEventArgs e)
        {
            if (Cursor != Helpers.CursorGrabbed && Cursor != Cursors.Wait)
            {
                Cursor = Helpers.CursorGrab;
            }
            // Takes keyboard focus so the Ctrl shortcuts and the LeftCtrl tracking work while the
            // pointer is over the timeline.
            Focus();
        }

        /// <summary>
        /// Completes whatever the left button started: a Ctrl rectangle zoom that also moves the
        /// sliders, or the end of a pan or capture. It then commits a dragged slider and resumes
        /// refresh.
        /// </summary>
        private void TimeLine_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (ctrl)
            {
                ZoomerEnd(true);
                Focus();
            }
            else if (Cursor == Helpers.CursorGrabbed || Cursor == Cursors.SizeWE)
            {
                Cursor = Helpers.CursorGrab;
                timeLines.ReleaseMouseCapture();
            }
            CurrentIndex = -1;
            SliderMoved();
            OnResumeAutoRefresh();
        }

        private void TimeLine_MouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (ctrl)
            {
                // The right-button rectangle is blue and, on release, zooms without moving the
                // sliders.
                ZoomerStart(Colors.Blue);
            }
        }
        private void TimeLine_MouseRightButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (ctrl)
            {
                ZoomerEnd(false);
                if (e != null)
                {
                    e.Handled = true;
                }
                Focus();
            }
        }

        /// <summary>
        /// Width changes refresh the visible width, the fit-to-width scale and the frame. Only a
        /// width change refits the zoom, through FixZoomIfNecesarry.
        /// </summary>
        private void TimeLine_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            if(timelines.Count > 0)
            {
                timelineVisibleWidth = ActualWidth - logFilesView2.ActualWidth;
                NormalUnitSize = timelineVisibleWidth / (Dates.TimelineEnd - Dates.TimelineStart).TotalHours;
                MinUnitSize = NormalUnitSize / 10;
                frame.Width = timelineVisibleWidth;
                if (e.WidthChanged)
                {
                    FixZoomIfNecesarry();
                }
            }
        }

        /// <summary>
        /// Handles panning, slider dragging and rectangle resizing during a mouse move.
        /// </summary>
        private void TimeLine_MouseMove(object sender, MouseEventArgs e)
        {
            if (Cursor == Helpers.CursorGrabbed && timelines[TimeAxis].IsMouseOver)
            {
                // Panning moves the offset by the drag distance. For example, with a start X of
                // 300, a current X of 250 and an offset of 1000, the new offset is 1050. Over the
                // header only the horizontal offset moves.
                var x = originalPosition.X - Mouse.GetPosition(timeLines).X + timelineHorizontalScroll.HorizontalOffset;
                timelineHorizontalScroll.ScrollToHorizontalOffset(x);
                timelineHorizontalScroll.UpdateLayout();
                e.Handled = true;
            }
            else if (Cursor == Helpers.CursorGrabbed)
            {
                var x = originalPosition.X - Mouse.GetPosition(timeLines).X + timelineHorizontalScroll.HorizontalOffset;
                timelineHorizontalScroll.ScrollToHorizontalOffset(x);
                timelineHorizontalScroll.UpdateLayout();

                // Elsewhere, the vertical pan is applied to both the rows and the file list, so
                // their rows stay aligned.
                var y = originalPosition.Y - Mouse.GetPosition(timeLines).Y + timelineVerticalScroll.VerticalOffset;
                timelineVerticalScroll.ScrollToVerticalOffset(y);
                timelineVerticalScroll.UpdateLayout();
                var viewer =  (ScrollViewer)Helpers.GetScrollViewer(logFilesView2);
                viewer.ScrollToVerticalOffset(y);
            }
            else if (e.LeftButton == MouseButtonState.Pressed)
            {
                if (ctrl && frame != null)
                {
                    ZoomerMove();
                }
                else if (moving != null)
                {
                    // Adds the pointer's X inside the slider line to the line's left edge, giving
                    // the pixel in timeline coordinates. Only positions strictly inside (0, header
                    // width) are accepted.
                    var position = moving.GetLeftPosition() + Mouse.GetPosition(moving.GetSlider()).X;

                    if (position < timelines[TimeAxis].GetWidth() && position > 0)
                    {
                        // The tooltip opens at the first move and then follows the pointer by its
                        // offset from that first point.
                        if (!toolTipOpened)
                        {
                            moving.ToolTip.IsOpen = true;
                            toolTipOpened = true;
                            tooltipInitialPosition = e.GetPosition(this);
                        }
                        else
                        {
                            moving.ToolTip.HorizontalOffset = e.GetPosition(this).X - tooltipInitialPosition.X;
                            moving.ToolTip.VerticalOffset = e.GetPosition(this).Y - tooltipInitialPosition.Y;
                        }
                        // Dragging start past current, or end before current, drags current along.
                        var shouldMoveCurrentToo = (sliderCurrent.GetLeftPosition() < position && moving == sliderStart) || (sliderCurrent.GetLeftPosition() > position && moving == sliderEnd);


                        // Start must stay left of end, end right of start, and current between the
                        // two. During the drag only the line and tooltip move; the time is written
                        // on release by SliderMoved.
                        if ((moving == sliderStart) && (position < sliderEnd.GetLeftPosition()))
                        {
                            //update text
                            SetSliderPosition(position, moving.Type);
                            if (shouldMoveCurrentToo)
                            {
                                SetSliderPosition(position, SliderEnum.Current);
                            }
                        }
                        else if ((moving == sliderEnd) && (position > sliderStart.GetLeftPosition()))
                        {
                            //update text
                            SetSliderPosition(position, moving.Type);
                            if (shouldMoveCurrentToo)
                            {
                                SetSliderPosition(position, SliderEnum.Current);
                            }
                        }
                        else if ((moving == sliderCurrent) && (position < sliderEnd.GetLeftPosition()) && (position > sliderStart.GetLeftPosition()))
                        {
                            //update text
                            SetSliderPosition(position, moving.Type);
                        }
                    }

                    e.Handled = true;
                }
            }
            else if (e.RightButton == MouseButtonState.Pressed)
            {
                if (ctrl && frame != null)
                {
                    ZoomerMove();
                }
            }
        }
        /// <summary>
        /// Ctrl shortcuts: Z undoes, 0 or Home resets to normal zoom, plus and minus zoom about the
        /// view centre, Left and Right pan 50 px, Up and Down scroll a row, and NumPad 5, 7 and 9
        /// put current, start or end at the centre time.
        /// </summary>
        private void TimeLine_KeyDown(object sender, KeyEventArgs e)
        {
            if (ctrl)
            {
                if (e.Key == Key.Z)
                {
                    MenuItem_UndoClick(null, null);
                }
                else if (e.Key == Key.D0 || e.Key == Key.NumPad0 || e.Key == Key.Home)
                {
                    UnitSize = NormalUnitSize;
                }
                else if (e.Key == Key.OemPlus || e.Key == Key.Add)
                {
                    Zoom(new Point() { X = timelineHorizontalScroll.HorizontalOffset + timelineVisibleWidth / 2 }, new Point { X = timelineVisibleWidth / 2 }, 1);
                }
                else if (e.Key == Key.OemMinus || e.Key == Key.Subtract)
                {
                    Zoom(new Point() { X = timelineHorizontalScroll.HorizontalOffset + timelineVisibleWidth / 2 }, new Point { X = timelineVisibleWidth / 2 }, -1);
                }
                else if (e.Key == Key.Left || e.Key == Key.NumPad4)
                {
                    timelineHorizontalScroll.ScrollToHorizontalOffset(timelineHorizontalScroll.HorizontalOffset - 50);
                }
                else if (e.Key == Key.Right || e.Key == Key.NumPad6)
                {
                    timelineHorizontalScroll.ScrollToHorizontalOffset(timelineHorizontalScroll.HorizontalOffset + 50);
                }
                else if (e.Key == Key.Up || e.Key == Key.NumPad8)
                {
                    Scroll(1);
                    e.Handled = true;
                }
                else if (e.Key == Key.Down || e.Key == Key.NumPad2)
                {
                    Scroll(-1);
                    e.Handled = true;
                }
                else if (e.Key == Key.NumPad5)
                {
                    // The centre time is timeline start plus the time of WindowStart + half the
                    // visible width.
                    SliderCurrent = Dates.TimelineStart + ConvertDistanceToTime(WindowStart + timelineVisibleWidth / 2);
                }
                else if (e.Key == Key.NumPad7)
                {
                    SliderStart = Dates.TimelineStart + ConvertDistanceToTime(WindowStart + timelineVisibleWidth / 2);
                }
                else if (e.Key == Key.NumPad9)
                {
                    SliderEnd = Dates.TimelineStart + ConvertDistanceToTime(WindowStart + timelineVisibleWidth / 2);
                }
            }
            // Up and Down are always marked handled, so the scroll viewers do not move on their
            // own and rows stay aligned with the list.
            if (e.Key == Key.Up || e.Key == Key.Down)
            {
                e.Handled = true;
            }

            // Only the first LeftCtrl press acts, so key repeat does not suspend refresh again. It
            // re-arms wheelFirst for one undo entry per Ctrl press.
            if (!ctrl && e.Key == Key.LeftCtrl)
            {
                Cursor = Cursors.Arrow;
                ctrl = true;
                wheelFirst = true;
                OnSuspendAutoRefresh(SliderEnum.Unknown);
            }

            if (ctrl && !shift && e.Key == Key.LeftShift)
            {
                shift = true;
            }
        }
        private void TimeLine_KeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.LeftCtrl)
            {
                ctrl = false;
                zoomer?.SetVisible(false);
                // Reuses the enter handler with null arguments, which it does not read, to restore
                // the grab cursor.
                TimeLine_MouseEnter(null, null);
                OnResumeAutoRefresh();
            }
            if (e.Key == Key.LeftShift)
            {
                shift = false;
            }
        }

        private void Timeline_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            resizing = true;
        }
        /// <summary>
        /// Attached to the horizontal scroll viewer. Zoom only acts while Ctrl is held, but the
        /// wheel is always marked handled.
        /// </summary>
        private void timelineVerticalScroll_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            Zoom(e.GetPosition(timeLines), e.GetPosition(timelineHorizontalScroll), e.Delta);
            e.Handled = true;
        }

        private void TimelineGrid_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Without Ctrl, the wheel scrolls the rows and the list by one row height instead.
            if (!ctrl)
            {
                Scroll(e.Delta);
                e.Handled = true;
            }
        }
        /// <summary>
        /// Turns the scroll offset into the window's left pixel, scaled by the full width (unitSize
        /// × total hours). For example, offset 500 of extent 2000 at 40 px/h over 50 h gives 500.
        /// Nothing happens until computeWindow has been set by a zoom or a refit.
        /// </summary>
        private void timelineHorizontalScroll_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (timelines.Count > 0)
            {
                if (computeWindow)
                {

                    var totalHours = (Dates.TimelineEnd - Dates.TimelineStart).TotalHours;
                    var newStart = timelineHorizontalScroll.HorizontalOffset / timelineHorizontalScroll.ExtentWidth * unitSize * totalHours;
                    WindowEnd = newStart + timelineVisibleWidth;
                    WindowStart = newStart;
                }
            }
        }

        /// <summary>
        /// Only flags the header to redraw its time grid.
        /// </summary>
        private void timelineVerticalScroll_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            if (computeWindow && timelines.ContainsKey(TimeAxis))
            {
                timelines[TimeAxis].DrawTimeGrid = true;
            }
        }

        private void TimelineItem_MouseLeave(object sender, MouseEventArgs e)
        {
            // Row controls sit one position after the grid canvas in timeLines, so row index − 1
            // is the list index. A sender that is not a row gives IndexOf −1 and is skipped.
            TimeLineControl tlControl = sender as TimeLineControl;
            var index = timeLines.Children.IndexOf(tlControl);
            if (index - 1 >= 0)
            {
                MouseEventArgs args = new MouseEventArgs(Mouse.PrimaryDevice, 0)
                {
                    RoutedEvent = Mouse.MouseLeaveEvent
                };

                var listItem = (ListViewItem)logFilesView2.ItemContainerGenerator.ContainerFromItem(logFilesView2.Items[index - 1]);
                listItem.RaiseEvent(args);
            }
        }

        private void TimelineItem_MouseEnter(object sender, MouseEventArgs e)
        {
            // Hover is not mirrored to the list while a slider is being dragged.
            if (moving == null)
            {
                TimeLineControl tlControl = sender as TimeLineControl;
                var index = timeLines.Children.IndexOf(tlControl);
                if (index - 1 >= 0)
                {
                    MouseEventArgs args = new MouseEventArgs(Mouse.PrimaryDevice, 0)
                    {
                        RoutedEvent = Mouse.MouseEnterEvent
                    };

                    var listItem = (ListViewItem)logFilesView2.ItemContainerGenerator.ContainerFromItem(logFilesView2.Items[index - 1]);
                    listItem.RaiseEvent(args);
                }
            }
        }
        private void ContexMenu_TimelineOpened(object sender, RoutedEventArgs e)
        {
            // Remembers where the menu opened. The Current, Start and End items convert this same
            // position to a time when clicked.
            mousePosition = Mouse.GetPosition(timelines[TimeAxis]);
            DateTime time = new DateTime(ConvertDistanceToTime(mousePosition.X).Ticks + StartDate.Ticks);
            // Current is offered only between the sliders, End only after start, and Start only
            // before end.
            if (SliderStart <= time && SliderEnd >= time)
            {
                miCurrent.IsEnabled = true;
            }
            else
            {
                miCurrent.IsEnabled = false;
            }
            miEnd.IsEnabled = time > SliderStart;
            miStart.IsEnabled = time < SliderEnd;
        }
        private void timelineBorder_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            DrawSliders();
            grid.DrawnOnce = false;
            grid.DrawTimeLineGrid(canvasGrid, Math.Max(DesiredSize.Height, timeLines.ActualHeight));
        }

        private void MenuItem_SetAtClick(object sender, RoutedEventArgs e)
        {
            SetAtPosition();
        }
        private void MenuItem_LastClick(object sender, RoutedEventArgs e)
        {
            SetLastPeriodRange();
        }
        private void MenuItem_NormalZoomClick(object sender, RoutedEventArgs e)
        {
            UnitSize = NormalUnitSize;
        }
        private void MenuItem_EntireClick(object sender, RoutedEventArgs e)
        {
            SetEntireRange();
        }
        private void MenuItem_FromNowClick(object sender, RoutedEventArgs e)
        {
            SetFromNowRange();
        }
        /// <summary>
        /// Restores the saved scale, then puts the view one pixel past the saved WindowStart,
        /// assigning WindowEnd before WindowStart.
        /// </summary>
        private void MenuItem_UndoClick(object sender, RoutedEventArgs e)
        {
            if (historyStack.IsUsed)
            {
                var tp = historyStack.Pop();
                UnitSize = tp.Item1;
                timelineHorizontalScroll.ScrollToHorizontalOffset(tp.Item2 + 1);
                WindowEnd = tp.Item2 + 1 + timelineVisibleWidth;
                WindowStart = tp.Item2 + 1;
            }
        }
        private void MenuItem_CurrentClick(object sender, RoutedEventArgs e)
        {
            DateTime time = new DateTime(ConvertDistanceToTime(mousePosition.X).Ticks + StartDate.Ticks);
            if (SliderStart <= time && SliderEnd >= time)
            {
                CurrentIndex = -1;
                SliderCurrent = time;
            }
        }
        /// <summary>
        /// Moving start past current pulls current up to start. MenuItem_EndClick mirrors this for
        /// end.
        /// </summary>
        private void MenuItem_StartClick(object sender, RoutedEventArgs e)
        {
            DateTime time = new DateTime(ConvertDistanceToTime(mousePosition.X).Ticks + StartDate.Ticks);
            if (time < SliderEnd)
            {
                SliderStart = time;
                if (SliderCurrent < SliderStart)
                {
                    SliderCurrent = SliderStart;
                }
            }
        }
        private void MenuItem_EndClick(object sender, RoutedEventArgs e)
        {
            DateTime time = new DateTime(ConvertDistanceToTime(mousePosition.X).Ticks + StartDate.Ticks);
            if (time > SliderStart)
            {
                SliderEnd = time;
                if (SliderCurrent > SliderEnd)
                {
                    SliderCurrent = SliderEnd;
                }
            }
        }

        #endregion
        #region Private methods
        /// <summary>
        /// The file list never scrolls by the wheel itself. Scroll moves the list and the rows
        /// together.
        /// </summary>
        private void LogFilesView2_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            e.Handled = true;
        }

        /// <summary>
        /// The second column takes the remaining width, but only when more than 100 px remain. For
        /// example, list 400, scrollbar 17 and first column 150 leave 233.
        /// </summary>
        private void LogFilesView2_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            var listView = sender as ListView;
            var gridView = listView.View as GridView;
            var widthConstant = listView.ActualWidth - SystemParameters.VerticalScrollBarWidth;
            var restWidth = widthConstant - gridView.Columns[0].Width;
            if (restWidth > 100)
            {
                gridView.Columns[1].Width = (widthConstant - gridView.Columns[0].Width);
            }
        }
        /// <summary>
        /// Runs on each layout pass until LineHeight is non-zero, measuring row and header height
        /// from the list's template. For example, a content extent of 210 over 10 items gives a row
        /// height of 21.
        /// </summary>
        private void logFilesView2_LayoutUpdated(object sender, EventArgs e)
        {
            if (logFilesView2.Items.Count > 0 && LineHeight == 0)
            {
                ScrollViewer scrollViewer = null;
                ScrollContentPresenter scrollContentPresenter = null;
                double totalHeight = 0;
                if (VisualTreeHelper.GetChild(logFilesView2, 0) is Border)
                {
                    var bdr = (Border)VisualTreeHelper.GetChild(logFilesView2, 0);
                    scrollViewer = (ScrollViewer)VisualTreeHelper.GetChild(bdr, 0);
                    totalHeight = bdr.ActualHeight;
                }
                else if (VisualTreeHelper.GetChild(logFilesView2, 0) is Decorator)
                {
                    var bdr = (Decorator)VisualTreeHelper.GetChild(logFilesView2, 0);
                    scrollViewer = (ScrollViewer)VisualTreeHelper.GetChild(bdr, 0);
                    totalHeight = bdr.ActualHeight;
                }
                else
                {
                    // When the list's first visual child is neither a Border nor a Decorator,
                    // fixed heights are used instead of measured ones.
                    LineHeight = 21;
                    HeaderHeight = 24;
                }
                if (scrollViewer != null)
                {
                    scrollContentPresenter = (ScrollContentPresenter)scrollViewer.Template.FindName("PART_ScrollContentPresenter", scrollViewer);
                    if (scrollContentPresenter != null)
                        LineHeight = scrollContentPresenter.ExtentHeight / logFilesView2.Items.Count;

                    // The header height is the border height minus the presenter height, then
                    // corrected by half the leftover. For example, border 300 and presenter 254
                    // give 46; a scroll viewer of 298 adds (298−254−46)/2 = −1, giving 45.
                    HeaderHeight = totalHeight - scrollContentPresenter.ActualHeight;
                    HeaderHeight += (scrollViewer.ActualHeight - scrollContentPresenter.ActualHeight - HeaderHeight) / 2;
                }
            }
        }

        private void LogFilesView2_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            logFilesView2.UpdateLayout();
            // Keeps the rows scrolled to the list's offset after selection scrolls the list. This
            // only applies to templates whose "Bd" is a Decorator (ListBoxChrome or Border).
            if (logFilesView2.Template.FindName("Bd", logFilesView2) is Decorator border)
            {
                if (border.Child is ScrollViewer scrollViewer)
                {
                    if (scrollViewer.Template.FindName("PART_ScrollContentPresenter", scrollViewer) is ScrollContentPresenter scrollPresenter)
                    {
                        timelineVerticalScroll.ScrollToVerticalOffset(scrollPresenter.VerticalOffset);
                    }
                }
            }
        }

        /// <summary>
        /// Sorts by the clicked column's binding path. Clicking the same column again while it is
        /// ascending sorts descending; any other click sorts ascending. The arrow adorner moves to
        /// the clicked header, and the rows are reordered to match.
        /// </summary>
        private void LogFilesView2_SortClick(object sender, RoutedEventArgs e)
        {
            currentSortColumn = sender as GridViewColumnHeader;
            string sortBy = ((System.Windows.Data.Binding)currentSortColumn.Column.DisplayMemberBinding).Path.Path;

            if (curSortCol != null)
            {
                AdornerLayer.GetAdornerLayer(curSortCol).Remove(curAdorner);
                logFilesView2.Items.SortDescriptions.Clear();
            }
            currentSortDirection = ListSortDirection.Ascending;
            if (curSortCol == currentSortColumn && curAdorner.Direction == currentSortDirection)
            {
                currentSortDirection = ListSortDirection.Descending;
            }

            curSortCol = currentSortColumn;
            curAdorner = new SortAdorner(curSortCol, currentSortDirection);

            AdornerLayer.GetAdornerLayer(curSortCol).Add(curAdorner);

            logFilesView2.Items.SortDescriptions.Clear();
            logFilesView2.Items.SortDescriptions.Add(new SortDescription(sortBy, currentSortDirection));
            SortTimeline(currentSortDirection, currentSortColumn.Content.ToString());
        }

        /// <summary>
        /// Highlights the hovered list item and outlines the matching row with the frame. On OS
        /// major version 5 the background changes, otherwise the border does.
        /// </summary>
        private void LogFilesItem_MouseEnter(object sender, MouseEventArgs e)
        {
            var listViewItem = sender as ListViewItem;
            var index = logFilesView2.Items.Cast<VirtualLogFile>().ToList().IndexOf((VirtualLogFile)listViewItem.DataContext);
            if(IsWinXP)
            {
                listViewItem.Background = SystemColors.HighlightBrush;
            }
            else
            {
                listViewItem.BorderBrush = Brushes.Black;
            }
            SetCurrentFrame(index);
        }
        private void LogFilesItem_MouseLeave(object sender, MouseEventArgs e)
        {
            var listViewItem = sender as ListViewItem;
            if (IsWinXP)
            {
                listViewItem.Background = SystemColors.ControlLightLightBrush;
            }
            else
            {
                listViewItem.BorderBrush = Brushes.Transparent;
            }
            HideFrame();
        }
        /// <summary>
        /// Raises LogFileClicked with every selected file, not only the one double-clicked.
        /// </summary>
        private void LogFileItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var logFiles = logFilesView2.SelectedItems.Cast<VirtualLogFile>().ToList();
            if (logFiles != null && logFiles.Count > 0)
            {
                OnLogFilesClicked(logFiles);
            }
        }

        /// <summary>
        /// Works out which of the three slider lines was pressed, suspends refresh for that slider
        /// and marks it as the one being moved.
        /// </summary>
        private void Slider_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.LeftButton == MouseButtonState.Pressed)
            {
                if (sender == sliderStart.GetSlider())
                {
                    OnSuspendAutoRefresh(SliderEnum.Start);
                    moving = sliderStart;
                }
                else if (sender == sliderEnd.GetSlider())
                {
                    OnSuspendAutoRefresh(SliderEnum.End);
                    moving = sliderEnd;
                }
                else if (sender == sliderCurrent.GetSlider())
                {
                    OnSuspendAutoRefresh(SliderEnum.Current);
                    moving = sliderCurrent;
                }
            }
        }

        private void Slider_MouseLeave(object sender, MouseEventArgs e)
        {
            if (Cursor != Helpers.CursorGrabbed && moving == null)
            {
                Cursor = Helpers.CursorGrab;
            }
        }

        /// <summary>
        /// The SizeWE cursor tells the left-button handler that the press is on a slider, so it
        /// captures instead of panning.
        /// </summary>
        private void Slider_MouseEnter(object sender, MouseEventArgs e)
        {
            if (Cursor != Helpers.CursorGrabbed && Cursor != Cursors.Wait)
            {
                Cursor = Cursors.SizeWE;
            }
        }
        private void DrawSliders()
        {
            DrawSlider(SliderEnum.Start);
            DrawSlider(SliderEnum.Current);
            DrawSlider(SliderEnum.End);
        }

        /// <summary>
        /// Ends a drag by closing and resetting the tooltip, then converting the line's pixel back
        /// into the slider time. If the current slider was dragged along, its line no longer
        /// matches its time and is converted too.
        /// </summary>
        private void SliderMoved()
        {
            if (moving != null)
            {
                moving.ToolTip.IsOpen = false;
                moving.ToolTip.HorizontalOffset = 0;
                moving.ToolTip.VerticalOffset = 0;
                toolTipOpened = false;
                Cursor = Cursors.Wait;
                UpdateTimes(moving.Type);
                if(sliderCurrent.GetLeftPosition() != ConvertTimeToDistance(SliderCurrent - StartDate))
                {
                    UpdateTimes(SliderEnum.Current);
                }
                Cursor = Cursors.Arrow;
            }
            moving = null;
        }

        /// <summary>
        /// Sizes the slider canvas to the height left below the header and rows, then creates the
        /// slider line on first use or repositions it. For example, a 400 px border, three 21 px
        /// rows, a 24 px header and 1 px borders give 400−63−24−2−2 = 309.
        /// </summary>
        private void DrawSlider(SliderEnum slider)
        {
            if (canvasSliders != null && canDrawSliders)
            {
                double totalHeights = 0;

                // Children 1 to Count−2 are the rows, between the grid canvas and the slider
                // canvas.
                for (int i = 1; i < timeLines.Children.Count - 1; i++)
                {
                    totalHeights += ((Canvas)timeLines.Children[i]).Height;
                }

                var newheight = timelineBorder.Height - totalHeights - timelineTime.ActualHeight - timelineBorder.BorderThickness.Top - timelineBorder.BorderThickness.Bottom - 2;
                canvasSliders.Height = newheight > 0 ? newheight : 0;
                if (slider == SliderEnum.Start)
                {
                    if (sliderStart == null)
                    {
                        // A new line is placed at the pixel of the slider's time and wired for the
                        // hover, cursor and drag handlers. Current is drawn in blue, start and end
                        // in black.
                        var line = grid.DrawLine(canvasSliders, SliderStart, Brushes.Black, ConvertTimeToDistance(SliderStart - StartDate), 4, 1);

                        line.MouseEnter += Slider_MouseEnter;
                        line.MouseLeave += Slider_MouseLeave;
                        line.MouseDown += Slider_MouseDown;

                        sliderStart = new CustomSlider(line, slider, canvasSliders, TimelineItem_MouseEnter, TimelineItem_MouseLeave);
                    }
                    else
                    {
                        // Count−2 is the number of rows, so the line spans their total height.
                        sliderStart.SetHeight(-LineHeight * (timeLines.Children.Count - 2));
                        SetSliderPosition(ConvertTimeToDistance(SliderStart - StartDate), slider);
                    }
                }
                else if (slider == SliderEnum.End)
                {
                    if (sliderEnd == null)
                    {
                        var line = grid.DrawLine(canvasSliders, SliderEnd, Brushes.Black, ConvertTimeToDistance(SliderEnd - StartDate), 4, 1);

                        line.MouseEnter += Slider_MouseEnter;
                        line.MouseLeave += Slider_MouseLeave;
                        line.MouseDown += Slider_MouseDown;

                        sliderEnd = new CustomSlider(line, slider, canvasSliders, TimelineItem_MouseEnter, TimelineItem_MouseLeave);
                    }
                    else
                    {
                        sliderEnd.SetHeight(-LineHeight * (timeLines.Children.Count - 2));
                        SetSliderPosition(ConvertTimeToDistance(SliderEnd - StartDate), slider);
                    }
                }
                else if (slider == SliderEnum.Current)
                {
                    if (sliderCurrent == null)
                    {
                        var line = grid.DrawLine(canvasSliders, SliderCurrent, Brushes.Blue, ConvertTimeToDistance(SliderCurrent - StartDate), 3, 10);

                        line.MouseEnter += Slider_MouseEnter;
                        line.MouseLeave += Slider_MouseLeave;
                        line.MouseDown += Slider_MouseDown;

                        sliderCurrent = new CustomSlider(line, slider, canvasSliders, TimelineItem_MouseEnter, TimelineItem_MouseLeave);
                    }
                    else
                    {
                        sliderCurrent.SetHeight(-LineHeight * (timeLines.Children.Count - 2));
                        SetSliderPosition(ConvertTimeToDistance(SliderCurrent - StartDate), slider);
                    }
                }
            }
        }
        /// <summary>
        /// Repositions every slider whose time is set; DateTime.MinValue means unset.
        /// </summary>
        private void UpdateSliders()
        {
            if (SliderStart != DateTime.MinValue)
            {
                SetSliderPosition(ConvertTimeToDistance(SliderStart - StartDate), SliderEnum.Start);
            }
            if (SliderEnd != DateTime.MinValue)
            {
                SetSliderPosition(ConvertTimeToDistance(SliderEnd - StartDate), SliderEnum.End);
            }
            if (SliderCurrent != DateTime.MinValue)
            {
                SetSliderPosition(ConvertTimeToDistance(SliderCurrent - StartDate), SliderEnum.Current);
            }
        }
        private void SlidersVisible(bool visible)
        {
            if (sliderStart != null)
            {
                sliderStart.SetVisibility(visible ? Visibility.Visible : Visibility.Hidden);
            }
            if (sliderEnd != null)
            {
                sliderEnd.SetVisibility(visible ? Visibility.Visible : Visibility.Hidden);
            }
            if (sliderCurrent != null)
            {
                sliderCurrent.SetVisibility(visible ? Visibility.Visible : Visibility.Hidden);
            }
        }

        /// <summary>
        /// Converts the slider line's pixel back to a time. The property is written only when the
        /// result differs by more than 500 ms, so pixel rounding does not shift an exact time or
        /// refire the filter. For example, 10:00:00.000 against a computed 10:00:00.300 is left
        /// unchanged.
        /// </summary>
        public void UpdateTimes(SliderEnum slider)
        {
            const int roundingToleranceMs = 500;
            if (slider == SliderEnum.Start)
            {
                TimeSpan timeOffset = ConvertDistanceToTime(sliderStart.GetLeftPosition());
                DateTime date = new DateTime(timeOffset.Ticks + StartDate.Ticks);
                double ms = (SliderStart - date).TotalMilliseconds;
                if (ms > roundingToleranceMs || ms < -roundingToleranceMs)
                {
                    SliderStart = date;
                }
            }
            else if (slider == SliderEnum.End)
            {
                TimeSpan timeOffset = ConvertDistanceToTime(sliderEnd.GetLeftPosition());
                DateTime date = new DateTime(timeOffset.Ticks + StartDate.Ticks);
                double ms = (SliderEnd - date).TotalMilliseconds;
                if (ms > roundingToleranceMs || ms < -roundingToleranceMs)
                {
                    SliderEnd = date;
                }
            }
            else if (slider == SliderEnum.Current)
            {
                TimeSpan timeOffset = ConvertDistanceToTime(sliderCurrent.GetLeftPosition());
                DateTime date = new DateTime(timeOffset.Ticks + StartDate.Ticks);
                double ms = (SliderCurrent - date).TotalMilliseconds;
                if (ms > roundingToleranceMs || ms < -roundingToleranceMs)
                {
                    SliderCurrent = date;
                }
            }
        }

        public void SetSliderPosition(double position, SliderEnum slider)
        {
            // Positions at or below 0 are ignored.
            if (position > 0)
            {
                string timeText;
                try
                {
                    // The tooltip shows the time at this pixel. If the time overflows, for example
                    // when the end is DateTime.MaxValue after SetFromNowRange, it shows
                    // DateTime.MaxValue instead.
                    timeText = (StartDate + ConvertDistanceToTime(position)).ToString("yyyy-M-d HH:mm:ss");
                }
                catch(ArgumentOutOfRangeException)
                {
                    timeText = DateTime.MaxValue.ToString("yyyy-M-d HH:mm:ss");
                }
                if (slider == SliderEnum.Start && sliderStart != null)
                {
                    // Keep height updated
                    if (mainGrid.ActualHeight > LineHeight * timeLines.Children.Count)
                    {
                        // Stretches the line to the panel height minus the rows. For example, with
                        // the grid at 500, LineHeight 20 and 5 children, Y1 becomes 500−60=440.
                        sliderStart.GetSlider().Y1 = mainGrid.ActualHeight - LineHeight * (timeLines.Children.Count - 2);
                    }
                    sliderStart.SetLeftPosition(position, WindowStart);
                    sliderStart.SetTooltip(timeText);
                    // Moving start or end raises ResetPeriod; moving current does not.
                    OnResetPeriod();
                }
                else if (slider == SliderEnum.End && sliderEnd != null)
                {
                    // Keep height updated
                    if (mainGrid.ActualHeight > LineHeight * timeLines.Children.Count)
                    {
                        sliderEnd.GetSlider().Y1 = mainGrid.ActualHeight - LineHeight * (timeLines.Children.Count - 2);
                    }
                    sliderEnd.SetLeftPosition(position, WindowEnd);
                    sliderEnd.SetTooltip(timeText);
                    OnResetPeriod();
                }
                else if (slider == SliderEnum.Current && sliderCurrent != null)
                {
                    // Keep height updated
                    if (mainGrid.ActualHeight > LineHeight * timeLines.Children.Count)
                    {
                        sliderCurrent.GetSlider().Y1 = mainGrid.ActualHeight - LineHeight * (timeLines.Children.Count - 2);
                    }
                    sliderCurrent.SetLeftPosition(position, -1);
                    sliderCurrent.SetTooltip(timeText);
                }
            }
        }

        /// <summary>
        /// Zooms in 10% steps while keeping the content under the cursor fixed. It acts only with
        /// Ctrl held or a zero delta, and only once there is a scroll extent.
        /// </summary>
        public void Zoom(Point absolutePos, Point relativePos, int delta)
        {
            if (ctrl || delta == 0)
            {
                if (timelineHorizontalScroll.ExtentWidth > 0)
                {
                    // Only the first zoom of each Ctrl press is saved for undo, not every wheel
                    // notch.
                    if (ctrl && wheelFirst)
                    {
                        historyStack.Push(UnitSize, WindowStart);
                        wheelFirst = false;
                    }

                    // ratio is where the cursor lies within the whole content, and
                    // relativeCursorPosition where it lies within the viewport.
                    double ratio = absolutePos.X / timelineHorizontalScroll.ExtentWidth;
                    var relativeCursorPosition = relativePos.X / timelineHorizontalScroll.ViewportWidth;

                    // A step is skipped if it would reach the limit. For example, 50 grows to 55,
                    // but stays 50 when MaxUnitSize is 54.
                    if (delta > 0)
                    {
                        if (unitSize + unitSize / 10 < MaxUnitSize)
                        {
                            unitSize += unitSize / 10;
                        }
                    }
                    else if (delta < 0)
                    {
                        if (unitSize - unitSize / 10 > MinUnitSize)
                        {
                            unitSize -= unitSize / 10;
                        }
                    }

                    UnitSize = unitSize;

                    // The window is not recomputed while layout changes the extent, then
                    // recomputed once after the new offset is applied.
                    computeWindow = false;
                    timeLines.UpdateLayout();

                    // Puts the same content fraction back under the cursor. For example, extent
                    // 4000→4400, ratio 0.25, cursor at the viewport middle of 800: 1100−400 = 700.
                    timelineHorizontalScroll.ScrollToHorizontalOffset(timelineHorizontalScroll.ExtentWidth * ratio - timelineHorizontalScroll.ViewportWidth * relativeCursorPosition);
                    timelineHorizontalScroll.UpdateLayout();

                    computeWindow = true;
                    timelineHorizontalScroll_ScrollChanged(null, null);
                    timelineVerticalScroll_ScrollChanged(null, null);
                }
            }
        }

        /// <summary>
        /// A positive delta moves the list and the rows up one row height, and any other delta
        /// moves them down one row height, so they stay aligned.
        /// </summary>
        public void Scroll(int delta)
        {
            var scrollViewer = (ScrollViewer)Helpers.GetScrollViewer(logFilesView2);
            if (delta > 0)
            {
                scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset - LineHeight);
                timelineVerticalScroll.ScrollToVerticalOffset(timelineVerticalScroll.VerticalOffset - LineHeight);
            }
            else
            {
                timelineVerticalScroll.ScrollToVerticalOffset(timelineVerticalScroll.VerticalOffset + LineHeight);
                scrollViewer.ScrollToVerticalOffset(scrollViewer.VerticalOffset + LineHeight);
            }
            timelineVerticalScroll.UpdateLayout();
        }

        private void ZoomerStart(Color color)
        {
            zoomer.Color = color;
            historyStack.Push(UnitSize, WindowStart);
            timeLines.CaptureMouse();
            Cursor = Cursors.Arrow;
            zoomer.SetVisible(true);
            // Passes the pointer X and two vertical measurements taken from the slider canvas (the
            // last child) and the vertical scroll position.
            zoomer.SetStart(Mouse.GetPosition(timeLines).X, timelineVerticalScroll.ViewportHeight - ((Canvas)timeLines.Children[timeLines.Children.Count - 1]).Height, timelineVerticalScroll.ExtentHeight - timelineVerticalScroll.VerticalOffset - timelineVerticalScroll.ViewportHeight);
        }

        private void ZoomerEnd(bool moveSliders)
        {
            timeLines.ReleaseMouseCapture();
            zoomer.SetVisible(false);
            // Both ends are converted at the old scale, before UnitSize changes below.
            var oldstart = ConvertDistanceToTime(zoomer.Start);
            var oldend = ConvertDistanceToTime(zoomer.End);

            // The left-button rectangle also sets start and end to its edges and clamps current
            // between them.
            if (moveSliders)
            {
                SliderStart = Dates.TimelineStart + ConvertDistanceToTime(zoomer.Start);
                SliderEnd = Dates.TimelineStart + ConvertDistanceToTime(zoomer.End);
                if (SliderCurrent < SliderStart)
                {
                    SliderCurrent = SliderStart;
                }
                else if (SliderCurrent > SliderEnd)
                {
                    SliderCurrent = SliderEnd;
                }
            }
            computeWindow = false;
            // The selected span fills the visible width. For example, 2 h on 800 px gives 400
            // px/h. A zero-width rectangle gives infinity, which the setter clamps to MaxUnitSize.
            UnitSize = timelineVisibleWidth / (oldend - oldstart).TotalHours;

            timeLines.UpdateLayout();
            timelineHorizontalScroll.ScrollToHorizontalOffset(ConvertTimeToDistance(oldstart));
            timelineHorizontalScroll.UpdateLayout();
            computeWindow = true;
            timelineHorizontalScroll_ScrollChanged(null, null);
            timelineVerticalScroll_ScrollChanged(null, null);
        }
        private void ZoomerMove()
        {
            zoomer.SetEnd(Mouse.GetPosition(timeLines).X, timelineVerticalScroll.ViewportHeight - ((Canvas)timeLines.Children[timeLines.Children.Count - 1]).Height, timelineVerticalScroll.ExtentHeight - timelineVerticalScroll.VerticalOffset - timelineVerticalScroll.ViewportHeight);
        }

        /// <summary>
        /// Fits the whole timeline into the view and puts start and end 15 px, at the current
        /// scale, outside the file bounds.
        /// </summary>
        public void SetEntireRange()
        {
            if (timelines.Count > 0)
            {
                double uSize = timelineVisibleWidth / (Dates.TimelineEnd - Dates.TimelineStart).TotalHours;
                // The slider times are computed at the scale in effect before the refit below.
                var start = Dates.FirstFileStart - ConvertDistanceToTime(15, unitSize);
                var end = Dates.LastFileEnd + ConvertDistanceToTime(15, unitSize);
                foreach (var line in timelines)
                {
                    line.Value.WindowEnd = timelineVisibleWidth;
                    line.Value.WindowStart = 0;
                }
                // When the scale changes, start is set silently and end fires the filter once; the
                // new scale is applied after that.
                if (Math.Round(UnitSize, 5) != Math.Round(uSize, 5))
                {
                    isShownEntire = true;
                    unitSize = uSize;
                    updateSuspended = true;
                    SliderStart = start;
                    updateSuspended = false;
                    SliderEnd = end;
                    UnitSize = unitSize;
                }
                // Covers the case where the scale already matched: the sliders are still moved,
                // and the default filter is marked again.
                if (SliderStart != start || SliderEnd != end)
                {
                    SliderStart = start;
                    SliderEnd = end;
                    DefaultTimeFilter = true;
                }
            }
        }
        /// <summary>
        /// Only when Online: start goes to local now (UtcNow plus the local offset), end to
        /// DateTime.MaxValue, and current to start, which fires the filter once. The view is zoomed
        /// to MaxUnitSize and start is placed one tenth into the view.
        /// </summary>
        public void SetFromNowRange()
        {
            if (timelines.Count > 0)
            {
                if (Online)
                {
                    updateSuspended = true;
                    SliderStart = DateTime.UtcNow + DateTimeOffset.Now.Offset;
                    SliderEnd = DateTime.MaxValue;
                    updateSuspended = false;
                    SliderCurrent = SliderStart;
                    UnitSize = MaxUnitSize;
                    var position = ConvertTimeToDistance(SliderStart - Dates.TimelineStart);
                    timelineHorizontalScroll.ScrollToHorizontalOffset(position - timelineVisibleWidth / 10);
                }
            }
        }

        /// <summary>
        /// Shows the parsed period ending at the last file's end, scaled to fill four fifths of the
        /// width. For example, 1000 px and 8 h give 800/8 = 100 px/h. A period that is not positive
        /// shows the entire range.
        /// </summary>
        public void SetLastPeriodRange()
        {
            TimeSpan period = Helpers.ParseDateTimeOffset(LastPeriodValue, LastPeriod);
            if (timelines.Count > 0)
            {
                if (period.Ticks > 0)
                {
                    UnitSize = (timelineVisibleWidth - timelineVisibleWidth / 5) / (Dates.TimelineEnd - (Dates.TimelineEnd - period)).TotalHours;
                    updateSuspended = true;
                    SliderEnd = Dates.LastFileEnd;
                    // Start is clamped to the first file's start when the period reaches past it.
                    if (Dates.FirstFileStart < Dates.LastFileEnd - period)
                    {
                        SliderStart = Dates.LastFileEnd - period;
                    }
                    else
                    {
                        SliderStart = Dates.FirstFileStart;
                    }
                    updateSuspended = false;
                    SliderCurrent = SliderStart;

                    // Places the start slider one tenth of the width in from the left edge.
                    WindowEnd = sliderStart.GetLeftPosition() - timelineVisibleWidth / 10 + timelineVisibleWidth;
                    WindowStart = sliderStart.GetLeftPosition() - timelineVisibleWidth / 10;
                    timelineHorizontalScroll.ScrollToHorizontalOffset(WindowStart);
                }
                else
                {
                    SetEntireRange();
                }
            }
        }
        /// <summary>
        /// Centres on AtPosition with the backward and forward spans, scaled so their sum fills
        /// four fifths of the width. For example, 1000 px with 1 h back and 3 h forward gives 200
        /// px/h. It does nothing unless AtPosition is set and lies strictly inside the timeline.
        /// </summary>
        public void SetAtPosition()
        {
            var at = AtPosition;
            if (at != DateTime.MinValue)
            {                 
                TimeSpan backward = Helpers.ParseDateTimeOffset(OffsetBackwardValue, OffsetBackward);
                TimeSpan forward = Helpers.ParseDateTimeOffset(OffsetForwardValue, OffsetForward);
                if (at < Dates.TimelineEnd && at > Dates.TimelineStart)
                {
                    var isAtStart = false;
                    updateSuspended = true;
                    UnitSize = (timelineVisibleWidth - timelineVisibleWidth / 5) / (forward + backward).TotalHours;
                    if (at - backward > Dates.TimelineStart)
                    {
                        SliderStart = at - backward;
                    }
                    else
                    {
                        SliderStart = Dates.TimelineStart;
                        isAtStart = true;
                    }
                    if (at + forward < Dates.TimelineEnd)
                    {
                        SliderEnd = at + forward;
                    }
                    else
                    {
                        SliderEnd = Dates.TimelineEnd;
                    }
                    updateSuspended = false;
                    SliderCurrent = at;
                    // When start was clamped to the timeline start, the view is centred on the end
                    // slider instead of leading with start.
                    if (isAtStart)
                    {
                        WindowEnd = sliderEnd.GetLeftPosition() - timelineVisibleWidth / 2 + timelineVisibleWidth;
                        WindowStart = sliderEnd.GetLeftPosition() - timelineVisibleWidth / 2;
                        timelineHorizontalScroll.ScrollToHorizontalOffset(WindowStart);
                    }
                    else
                    {
                        WindowEnd = sliderStart.GetLeftPosition() - timelineVisibleWidth / 10 + timelineVisibleWidth;
                        WindowStart = sliderStart.GetLeftPosition() - timelineVisibleWidth / 10;
                        timelineHorizontalScroll.ScrollToHorizontalOffset(WindowStart);
                    }
                }
            }
        }
        /// <summary>
        /// Re-fits after a width change in one of three ways: refit the entire range, frame the
        /// sliders when not resizing, or keep the window while resizing.
        /// </summary>
        private void FixZoomIfNecesarry()
        {
            if (isShownEntire)
            {
                unitSize = timelineVisibleWidth / (Dates.TimelineEnd - Dates.TimelineStart).TotalHours;
                computeWindow = true;
                WindowEnd = timelineVisibleWidth;
                WindowStart = 0;
                UnitSize = unitSize;
                timelineVerticalScroll_ScrollChanged(null, null);
                timelines[TimeAxis].grid.DrawnOnce = false;
                if (timelineInitialized && canvasGrid.ActualWidth > timelineVisibleWidth)
                {
                    grid.DrawTimeLineGrid(canvasGrid, Math.Max(DesiredSize.Height, timeLines.ActualHeight));
                }
            }
            else if (!resizing)
            {
                // The slider span takes one seventh of the width, and the window ends 100 px past
                // the end slider. For example, 700 px and a 2 h span give 700/14 = 50 px/h.
                unitSize = timelineVisibleWidth / ((Dates.SliderEnd - Dates.SliderStart).TotalHours * 7);
                computeWindow = true;
                UnitSize = unitSize;
                WindowEnd = ConvertTimeToDistance(Dates.SliderEnd - Dates.TimelineStart) + 100;
                grid.DrawnOnce = false;
                WindowStart = WindowEnd - timelineVisibleWidth;
                timelineHorizontalScroll.ScrollToHorizontalOffset(WindowStart);
                timelineVerticalScroll_ScrollChanged(null, null);
            }
            else if (resizing)
            {
                UpdateUnitSize();
                // Keeps the left edge and extends the window by the new width. WindowStart is then
                // recomputed from WindowEnd, which shifts it one pixel.
                WindowEnd = WindowStart + timelineVisibleWidth + 1;
                grid.DrawnOnce = false;
                WindowStart = WindowEnd - timelineVisibleWidth;
                if (timelineInitialized)
                {
                    grid.DrawTimeLineGrid(canvasGrid, Math.Max(DesiredSize.Height, timeLines.ActualHeight));
                }
                DrawSliders();
                timelines[TimeAxis].DrawTimeGrid = true;
                timelines[TimeAxis].DrawBackGround();
            }
            resizing = false;
        }

        /// <summary>
        /// Hours times pixels per hour; for example, 1.5 h at 40 px/h is 60 px. An infinite scale
        /// yields 0.
        /// </summary>
        internal double ConvertTimeToDistance(TimeSpan span)
        {
            if (double.IsInfinity(UnitSize))
            {
                return 0;
            }
            return span.TotalHours * UnitSize;
        }
        /// <summary>
        /// Pixels divided by pixels per hour gives hours, converted to ticks (1 h = 36,000,000,000
        /// ticks). For example, 60 px at 40 gives 1.5 h. A second argument of 0 means the current
        /// UnitSize.
        /// </summary>
        internal TimeSpan ConvertDistanceToTime(double theDistance, double theUnitySize = 0)
        {
            if (theUnitySize == 0)
            {
                theUnitySize = UnitSize;
            }
            return new TimeSpan((long)((theDistance / theUnitySize) * 60 * 60 * 1000 * 10000));
        }

        internal IList GetSelectedItems()
        {
            return logFilesView2.SelectedItems;
        }

        /// <summary>
        /// Refreshes the scale and grid after the files' splitting changes. With autoscroll and
        /// AutoMove, the current slider is placed at nine tenths of the view.
        /// </summary>
        public void SplitFilesChanged()
        {
            if (timelines.Count > 0)
            {
                UpdateUnitSize();
                timelines[TimeAxis].DrawTimeGrid = true;
                grid.DrawTimeLineGrid(canvasGrid, Math.Max(DesiredSize.Height, timeLines.ActualHeight));
                if (autoscroll && AutoMove)
                {
                    timelineHorizontalScroll.ScrollToHorizontalOffset(sliderCurrent.GetLeftPosition() - timelineVisibleWidth * 9 / 10);
                }
            }
        }
        public void Autoscroll(bool autoScroll, bool autoRefresh)
        {
            autoscroll = autoScroll;
            autorefresh = autoRefresh;
            // With autoscroll, autorefresh and AutoMove all on, end is pinned to the timeline end.
            // Refresh is resumed in every case.
            if (autoscroll && autorefresh && AutoMove)
            {
                SliderEnd = Dates.TimelineEnd;
            }
            OnResumeAutoRefresh();
        }

        /// <summary>
        /// For example, a start of 10:00 and an end of 12:00 with current outside them gives 11:00.
        /// </summary>
        private DateTime ComputeCurrentIfRequired(TimelineDates dates)
        {
            if (dates.SliderCurrent < dates.SliderEnd && dates.SliderCurrent > dates.SliderStart)
            {
                return dates.SliderCurrent;
            }
            else
            {
                return new DateTime(dates.SliderStart.Ticks + (dates.SliderEnd - dates.SliderStart).Ticks / 2 );
            }
        }

        /// <summary>
        /// Raises TimeChanged and then records the applied slider times in Dates. The comparison
        /// with Dates tells which of start and end changed.
        /// </summary>
        private void TimeFilterChanged()
        {
            if (timelineInitialized)
            {
                var startMoved = false;
                var endMoved = false;
                if (SliderStart != Dates.SliderStart)
                {
                    startMoved = true;
                }
                if (SliderEnd != Dates.SliderEnd)
                {
                    endMoved = true;
                }
                // Offline, if start moves further before the first file's start while the previous
                // start was already before it and end did not move (or the mirror case for end),
                // listeners are told not to update filters. For example, first file 09:00, old
                // start 08:50, new 08:40.
                if (!Online && (Dates.FirstFileStart > SliderStart && Dates.FirstFileStart > Dates.SliderStart && !endMoved ||
                                Dates.LastFileEnd < SliderEnd && Dates.LastFileEnd < Dates.SliderEnd && !startMoved))
                {
                    OnTimeChanged(SliderStart, SliderEnd, SliderCurrent, false, CurrentIndex);
                }
                else
                {
                    OnTimeChanged(SliderStart, SliderEnd, SliderCurrent, true, CurrentIndex);
                    // Any filter change that does need updating ends the default filter.
                    DefaultTimeFilter = false;
                }
                if (SliderStart != Dates.SliderStart)
                {
                    Dates.SliderStart = SliderStart;
                }
                if (SliderEnd != Dates.SliderEnd)
                {
                    Dates.SliderEnd = SliderEnd;
                }
            }
        }
        private void UpdateUnitSize()
        {
            // Subtracting 1e-8 makes the value differ, so WPF runs the UnitSize callback and
            // everything is rebuilt at effectively the same scale.
            UnitSize = UnitSize - 0.00000001;
        }
        /// <summary>
        /// Rebuilds everything that depends on the scale: the entire-range flag, the grid scale,
        /// the row intervals at the new granularity, the row widths, the grid canvas and the
        /// sliders.
        /// </summary>
        private void UpdateUnitSize(double newValue)
        {
            if (!double.IsInfinity(newValue))
            {
                // isShownEntire is true when the file span at the new scale is narrower than the
                // visible width.
                if(ConvertTimeToDistance(Dates.LastFileEnd - Dates.FirstFileStart) < timelineVisibleWidth)
                {
                    isShownEntire = true;
                }
                else
                {
                    isShownEntire = false;
                }
                grid.DrawnOnce = false;
                grid.UnitSize = newValue;
                unitSize = newValue;
                var generatedItems = new ConcurrentDictionary<string, List<Tuple<DateTime, DateTime>>>();
                granularity = ConvertDistanceToTime(20, 0);
                var options = new ParallelOptions();
                // One degree of parallelism makes the loop run one item at a time; results go into
                // a dictionary keyed like timelines.
                options.MaxDegreeOfParallelism = 1;
                Parallel.ForEach(timelines, options, item =>
                    {
                        generatedItems.GetOrAdd(item.Key, GenerateItems(item.Value.LogFile, granularity));
                    });
                foreach (var time in timelines)
                {
                    time.Value.UnitSize = newValue;
                    time.Value.Items = generatedItems[time.Key];
                    // Each row is as wide as the whole timeline span at the new scale.
                    time.Value.Width = ConvertTimeToDistance(EndDate - StartDate);
                }
                // Clearing the grid canvas also removes the frame, so the frame is added back.
                canvasGrid?.Children.Clear();
                canvasGrid?.Children.Add(frame);
                if (timelineInitialized && canvasGrid.ActualWidth <= timelineVisibleWidth)
                {
                    grid.DrawTimeLineGrid(canvasGrid, Math.Max(DesiredSize.Height, timeLines.ActualHeight));
                    timelines[TimeAxis].DrawTimeGrid = true;
                    timelines[TimeAxis].DrawBackGround();
                }
                DrawSliders();
            }
        }

        /// <summary>
        /// Shows the frame over the visible part of one row. Each row's height is the scroll extent
        /// minus the slider canvas height, divided by the item count. For example,
        /// (int)(330−120)/10 = 21, so index 3 gets top 63.
        /// </summary>
        private void SetCurrentFrame(int index)
        {
            if (frame != null)
            {
                if (!canvasGrid.Children.Contains(frame))
                {
                    canvasGrid.Children.Add(frame);
                }
                frame.Visibility = Visibility.Visible;
                frame.Width = timelineVisibleWidth;
                frame.Height = LineHeight - 1;
                Canvas.SetLeft(frame, WindowStart);

                if (logFilesView2.Items.Count > 0)
                {
                    Canvas.SetTop(frame, (int)(timelineVerticalScroll.ExtentHeight - ((Canvas)timeLines.Children[timeLines.Children.Count - 1]).Height) / ((double)logFilesView2.Items.Count) * index);
                }
            }
        }
        private void HideFrame()
        {
            if (frame != null)
            {
                frame.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Pulls every row control out and reinserts them before the last child, the slider canvas.
        /// For Filename it sorts by control name. Otherwise it follows the list's sorted Items,
        /// matched by Helpers.CreateFilename, and First throws if a row is not found.
        /// </summary>
        private void SortTimeline(ListSortDirection newDir, string collumn)
        {
            var collection = new List<TimeLineControl>();
            foreach (var item in timeLines.Children)
            {
                if (item is TimeLineControl)
                {
                    collection.Add(item as TimeLineControl);
                }
            }
            foreach (var item2 in collection)
            {
                timeLines.Children.Remove(item2);
            }
            if (collumn == "Filename")
            {
                if (newDir == ListSortDirection.Ascending)
                {
                    foreach (var item2 in collection.OrderBy(x => x.Name))
                    {
                        timeLines.Children.Insert(timeLines.Children.Count - 1, item2);
                    }
                }
                else
                {
                    foreach (var item2 in collection.OrderByDescending(x => x.Name))
                    {
                        timeLines.Children.Insert(timeLines.Children.Count - 1, item2);
                    }
                }
            }
            else
            {
                foreach (var item in logFilesView2.Items)
                {
                    timeLines.Children.Insert(timeLines.Children.Count - 1, collection.First(x => x.Name == Helpers.CreateFilename(((VirtualLogFile)item).LogFile.FileName)));
                }
            }
        }

        #endregion
    }
}
