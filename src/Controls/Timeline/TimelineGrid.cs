/*
 * Draws vertical time grid lines onto a WPF Canvas for a timeline, and on the time axis also date
 * or time labels and a horizontal delimiter. DrawTimeLineGrid picks the finest step whose pixel
 * spacing reaches MinimumUnitWidth, rounds StartDate up to that step's next boundary and passes
 * the first line's date and offset to DrawIncrementLines. The base DrawIncrementLines records
 * which pixel span has been drawn. It sets the shared cursor state (curX, curDate, curLine, k,
 * minX, maxX and the format flags) for only the part of the window still to draw. Subclass
 * overrides call it first and then walk that cursor up to maxX. Set WindowStart, WindowEnd,
 * UnitSize, StartDate, MinimumUnitWidth and the brushes before each draw; clearing DrawnOnce makes
 * the next call start a fresh range.
 */
using System;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Rendario.Infra.LogViewer.Controls.Timeline
{
    /// <summary>
    /// X values are canvas pixels counted from the position of StartDate, since every first-line
    /// offset is the hours after StartDate times UnitSize.
    /// </summary>
    public abstract class TimelineGrid
    {
        /// <summary>
        /// maxX and minX bound the pixel span drawn by the current call; maxX is also the
        /// subclasses' loop end and feeds the delimiter width.
        /// </summary>
        protected double maxX;
        private double minX;
        /// <summary>
        /// drawnFrom and drawnTo hold the pixel span drawn since DrawnOnce was last set, so later
        /// calls add only the newly exposed side.
        /// </summary>
        private double drawnFrom;
        private double drawnTo;
        /// <summary>
        /// Label format flags, set by each DrawIncrementLines call from the step length:
        /// miliseconds for steps of 100 ms or less, seconds for 30 s or less.
        /// </summary>
        protected bool seconds;
        protected bool miliseconds;
        /// <summary>
        /// Whole steps skipped to reach minX in the last DrawIncrementLines call; the time axis
        /// reads it to keep label spacing in line across passes.
        /// </summary>
        protected int k;

        public abstract Line DrawLine(Canvas grid, DateTime curDate, Brush brush, int majorEvery, double curX, int curLine, int thicknes = -1, int zIndex = 1);

        public abstract Line DrawLine(Canvas grid, DateTime curDate, Brush brush, double curX, int thicknes, int zIndex = 1);
        /// <summary>
        /// Visible pixel span. If either bound is NaN, every range comparison fails, maxX becomes
        /// NaN and the subclass loops draw no lines.
        /// </summary>
        public double WindowStart { get; set; }
        public double WindowEnd { get; set; }
        /// <summary>
        /// DrawTimeLineGrid picks brushes by step: SecondsLineBrush up to 30 s, MinuteLineBrush for
        /// 1 to 30 min, HourLineBrush for hour, 12-hour, day and month steps, and DayLineBrush for
        /// week and year steps.
        /// </summary>
        public Brush SecondsLineBrush { get; set; }
        public Brush MinuteLineBrush { get; set; }
        public Brush HourLineBrush { get; set; }
        public Brush DayLineBrush { get; set; }
        public Brush MonthLineBrush { get; set; }
        public Brush YearLineBrush { get; set; }

        /// <summary>
        /// A step is chosen only when its spacing in pixels is at least this value.
        /// </summary>
        public double MinimumUnitWidth { get; set; }

        /// <summary>
        /// Pixels per hour of timeline.
        /// </summary>
        public double UnitSize { get; set; }

        public DateTime StartDate { get; set; }

        public DateTime EndDate { get; set; }

        /// <summary>
        /// Set by the first DrawIncrementLines call; clear it to make the next call draw the window
        /// as a new range.
        /// </summary>
        public bool DrawnOnce { get; set; }

        protected double Height { get; set; }

        /// <summary>
        /// Date of the line at curX; DrawTimeLineGrid's local curDate hides this property, which is
        /// set by DrawIncrementLines and advanced by the subclass loops.
        /// </summary>
        protected DateTime curDate { get; set; }

        /// <summary>
        /// One-based index of the line at curX, counted from the first line after StartDate, passed
        /// on to DrawLine.
        /// </summary>
        protected int curLine { get; set; }

        protected double curX { get; set; }

        /// <summary>
        /// Draws time grid lines in the canvas
        /// </summary>
        /// <param name="grid"></param>
        public void DrawTimeLineGrid(Canvas grid, double height)
        {
            // Kept for DrawLine and for the Height > 0 check before the time axis delimiter.
            Height = height;
            // set time units

            var miliSecond = UnitSize / 3600000;
            // Pixel width of each candidate step, derived from UnitSize pixels per hour; example:
            // UnitSize 120 gives 2 px per minute, 30 px per 15 min and 60 px per 30 min.
            var lineEvery10Ms = UnitSize / 360000;
            var lineEvery100Ms = UnitSize / 36000;
            var lineEverySecond = UnitSize / 3600;
            var lineEvery30s = UnitSize / 120;
            var lineEveryMinute = UnitSize / 60;

            var lineEvery15Min = UnitSize / 4;
            var lineEvery30Min = UnitSize / 2;
            var lineEveryHour = UnitSize;
            var lineEvery12Hours = UnitSize * 12;
            var lineEveryDay = UnitSize * 24;
            var lineEveryWeek = UnitSize * 24 * 7;
            var lineEveryMonth = UnitSize * 24 * 30;
            // Month and year widths use 30 and 365 days, the same fixed lengths as the steps
            // passed below.
            var lineEveryYear = UnitSize * 24 * 365;

            DateTime curDate;
            // Tests run from the finest step to the coarsest, so the first wide enough one wins;
            // example: UnitSize 120 with MinimumUnitWidth 50 fails up to 15 min (30 px) and picks
            // 30 min (60 px). If no step is wide enough, nothing is drawn.
            if (miliSecond >= MinimumUnitWidth)
            {
                curDate = this.StartDate;
                // Rebuilding the date drops ticks below one millisecond, so it differs from
                // StartDate only when such ticks exist.
                var startDate = new DateTime(curDate.Year, StartDate.Month, StartDate.Day, StartDate.Hour, StartDate.Minute, StartDate.Second, StartDate.Millisecond);
                // Rounding up makes the first line fall at or after StartDate, so its distance is
                // zero or positive and matches its date.
                startDate = startDate.AddMilliseconds((startDate == StartDate) ? 0 : 1);
                DrawIncrementLines(grid, startDate, (startDate - StartDate).TotalHours * UnitSize, TimeSpan.FromMilliseconds(1), miliSecond, SecondsLineBrush);
            }
            else if (lineEvery10Ms >= MinimumUnitWidth)
            {
                curDate = this.StartDate;
                // Integer division floors to a 10 ms mark; example: 12:00:00.437 floors to .430,
                // which differs from StartDate and so rounds up to .440, 3 ms later.
                var startDate = new DateTime(curDate.Year, StartDate.Month, StartDate.Day, StartDate.Hour, StartDate.Minute, StartDate.Second, (StartDate.Millisecond / 10) * 10);
                startDate = startDate.AddMilliseconds((startDate == StartDate) ? 0 : 10);
                DrawIncrementLines(grid, startDate, (startDate - StartDate).TotalHours * UnitSize, TimeSpan.FromMilliseconds(10), lineEvery10Ms, SecondsLineBrush);
            }
            else if (lineEvery100Ms >= MinimumUnitWidth)
            {
                curDate = this.StartDate;
                var startDate = new DateTime(curDate.Year, StartDate.Month, StartDate.Day, StartDate.Hour, StartDate.Minute, StartDate.Second, (StartDate.Millisecond / 100) * 100);
                startDate = startDate.AddMilliseconds((startDate == StartDate) ? 0 : 100);
                DrawIncrementLines(grid, startDate, (startDate - StartDate).TotalHours * UnitSize, TimeSpan.FromMilliseconds(100), lineEvery100Ms, SecondsLineBrush);
            }
            else if (lineEverySecond >= MinimumUnitWidth)
            {
                curDate = this.StartDate;
                var startDate = new DateTime(curDate.Year, StartDate.Month, StartDate.Day, StartDate.Hour, StartDate.Minute, StartDate.Second);
                startDate = startDate.AddSeconds((startDate == StartDate) ? 0 : 1);
                DrawIncrementLines(grid, startDate, (startDate - StartDate).TotalHours * UnitSize, TimeSpan.FromSeconds(1), lineEverySecond, SecondsLineBrush);
            }
            else if (lineEvery30s >= MinimumUnitWidth)
            {
                curDate = this.StartDate;
                DateTime startDate;
                // Seconds 0 to 29 give :30 of the same minute and 30 to 59 the start of the next
                // minute, so the first line always falls after StartDate.
                if (curDate.Second < 30)
                    startDate = new DateTime(curDate.Year, StartDate.Month, StartDate.Day, StartDate.Hour, curDate.Minute, 30);
                else
                    startDate = new DateTime(curDate.Year, StartDate.Month, StartDate.Day, StartDate.Hour, curDate.Minute, 0).AddMinutes(1);
                DrawIncrementLines(grid, startDate, (startDate - StartDate).TotalHours * UnitSize, TimeSpan.FromSeconds(30), lineEvery30s, SecondsLineBrush);
            }
            else if (lineEveryMinute >= MinimumUnitWidth)
            {
                curDate = this.StartDate;
                var startDate = new DateTime(curDate.Year, StartDate.Month, StartDate.Day, StartDate.Hour, curDate.Minute, 0);
                startDate = startDate.AddMinutes((startDate == StartDate) ? 0 : 1);
                DrawIncrementLines(grid, startDate, (startDate - StartDate).TotalHours * UnitSize, TimeSpan.FromMinutes(1), lineEveryMinute, MinuteLineBrush);
            }
            else if (lineEvery15Min >= MinimumUnitWidth)
            {
                curDate = this.StartDate;
                DateTime startDate;
                // Each quarter maps to the next quarter-hour mark: minutes 0 to 14 give :15, up to
                // minute 45 or later giving the next full hour.
                if (curDate.Minute >= 45)
                    startDate = new DateTime(curDate.Year, StartDate.Month, StartDate.Day, curDate.Hour, 0, 0).AddHours(1);
                else if (curDate.Minute >= 30)
                    startDate = new DateTime(curDate.Year, StartDate.Month, StartDate.Day, curDate.Hour, 45, 0);
                else if (curDate.Minute >= 15)
                    startDate = new DateTime(curDate.Year, StartDate.Month, StartDate.Day, curDate.Hour, 30, 0);
                else
                    startDate = new DateTime(curDate.Year, StartDate.Month, StartDate.Day, curDate.Hour, 15, 0);
                DrawIncrementLines(grid, startDate, (startDate - StartDate).TotalHours * UnitSize, TimeSpan.FromMinutes(15), lineEvery15Min, MinuteLineBrush);
            }
            else if (lineEvery30Min >= MinimumUnitWidth)
            {
                curDate = this.StartDate;
                DateTime startDate;
                if (curDate.Minute < 30)
                    startDate = new DateTime(curDate.Year, StartDate.Month, StartDate.Day, curDate.Hour, 30, 0);
                else
                    startDate = new DateTime(curDate.Year, StartDate.Month, StartDate.Day, curDate.Hour, 0, 0).AddHours(1);
                DrawIncrementLines(grid, startDate, (startDate - StartDate).TotalHours * UnitSize, TimeSpan.FromMinutes(30), lineEvery30Min, MinuteLineBrush);
            }
            else if (lineEveryHour >= MinimumUnitWidth)
            {
                curDate = this.StartDate;
                var startDate = new DateTime(curDate.Year, StartDate.Month, StartDate.Day, curDate.Hour, 0, 0);
                startDate = startDate.AddHours((startDate == StartDate) ? 0 : 1);
                DrawIncrementLines(grid, startDate, (startDate - StartDate).TotalHours * UnitSize, TimeSpan.FromHours(1), lineEveryHour, HourLineBrush);
            }
            else if (lineEvery12Hours >= MinimumUnitWidth)
            {
                curDate = StartDate;
                DateTime startDate;
                // Before noon the first line is noon that day, otherwise the next midnight.
                if (curDate.Hour < 12)
                    startDate = new DateTime(curDate.Year, StartDate.Month, curDate.Day, 12, 0, 0);
                else
                    startDate = new DateTime(curDate.Year, StartDate.Month, curDate.Day, 0, 0, 0).AddDays(1);
                // From 12-hour steps upward d is passed as true, so labels show dates instead of
                // times.
                DrawIncrementLines(grid, startDate, (startDate - StartDate).TotalHours * UnitSize, TimeSpan.FromHours(12), lineEvery12Hours, HourLineBrush, 0, true);
            }
            else if (lineEveryDay >= MinimumUnitWidth)
            {
                curDate = StartDate;
                var startDate = new DateTime(curDate.Year, StartDate.Month, StartDate.Day, 0, 0, 0);
                startDate = startDate.AddDays((startDate == StartDate) ? 0 : 1);
                DrawIncrementLines(grid, startDate, (startDate - StartDate).TotalHours * UnitSize, TimeSpan.FromDays(1), lineEveryDay, HourLineBrush, 0, true);
            }
            else if (lineEveryWeek >= MinimumUnitWidth)
            {
                curDate = this.StartDate;
                DateTime startDate;
                // The first line is the next of days 7, 14, 21 and 28 or the 1st of next month,
                // but later lines are a fixed 7 days apart; example: a start on the 3rd of a
                // 31-day month gives the 7th, 14th, 21st, 28th and then the 4th.
                if (curDate.Day < 7)
                    startDate = new DateTime(curDate.Year, StartDate.Month, 7, 0, 0, 0);
                else if (curDate.Day < 14)
                    startDate = new DateTime(curDate.Year, StartDate.Month, 14, 0, 0, 0);
                else if (curDate.Day < 21)
                    startDate = new DateTime(curDate.Year, StartDate.Month, 21, 0, 0, 0);
                else if (curDate.Day < 28)
                    startDate = new DateTime(curDate.Year, StartDate.Month, 28, 0, 0, 0);
                else
                    startDate = new DateTime(curDate.Year, StartDate.Month, 1, 0, 0, 0).AddMonths(1);
                DrawIncrementLines(grid, startDate, (startDate - StartDate).TotalHours * UnitSize, TimeSpan.FromDays(7), lineEveryWeek, DayLineBrush, 1, true);
            }
            else if (lineEveryMonth >= MinimumUnitWidth)
            {
                curDate = this.StartDate;
                var startDate = new DateTime(curDate.Year, StartDate.Month, 1, 0, 0, 0);
                startDate = startDate.AddMonths((startDate == StartDate) ? 0 : 1);
                // Steps are a fixed 30 days, so lines after the first month start drift off the
                // 1st; example: from 1 February in a non-leap year the next line is 3 March.
                DrawIncrementLines(grid, startDate, (startDate - StartDate).TotalHours * UnitSize, TimeSpan.FromDays(30), lineEveryMonth, HourLineBrush, 12, true);
            }
            else if (lineEveryYear >= MinimumUnitWidth)
            {
                curDate = this.StartDate;
                // The first line is midnight of the same calendar date one year after StartDate,
                // then every 365 days.
                var startDate = curDate.AddYears(1).Date;
                DrawIncrementLines(grid, startDate, (startDate.Date - StartDate).TotalHours * UnitSize, TimeSpan.FromDays(365), lineEveryYear, DayLineBrush, 1, true);
            }
        }

        /// <summary>
        /// Label format flag: true for steps of 7 days or more, or when the caller passes d.
        /// </summary>
        protected bool date = true;

        /// <summary>
        /// Draws increment lines starting from firstLineDate which is first line date
        /// and firstLineDistance which is distance from curDate line to start of grid
        /// </summary>
        /// <param name="grid">target grid</param>
        /// <param name="firstLineDate">first line date</param>
        /// <param name="firstLineDistance">first line distance from start of grid</param>
        /// <param name="timeStep">time step between each line</param>
        /// <param name="unitSize">distance between each line</param>
        /// <param name="brush">line Brush</param>
        public virtual bool DrawIncrementLines(Canvas grid, DateTime firstLineDate, double firstLineDistance, TimeSpan timeStep, double unitSize, Brush brush, int majorEvery = 0, bool d = false)
        {
            // Example: a 1 s step sets seconds but not miliseconds, giving HH:mm:ss labels; a 1
            // min step clears both, giving HH:mm.
            miliseconds = timeStep.TotalMilliseconds <= 100;
            seconds = timeStep.TotalSeconds <= 30;
            date = timeStep.TotalDays >= 7 || d;

            // The cursor starts at the first line and is moved below to the start of the span
            // still to draw.
            curX = firstLineDistance;
            curDate = firstLineDate;
            curLine = 1;
            // After the first draw, only one newly exposed side is handled per call, the left one
            // first. If the window is still inside the drawn range, it returns false and nothing
            // is added. A window that jumped clear of the drawn range starts a new one, as the gap
            // between them is not drawn.
            if (DrawnOnce && WindowEnd >= drawnFrom && WindowStart <= drawnTo)
            {
                if (WindowStart < drawnFrom)
                {
                    // Left side exposed: the span to draw runs from the new WindowStart up to the
                    // old left edge.
                    maxX = drawnFrom;
                    minX = WindowStart;
                    drawnFrom = WindowStart;
                }
                else if (WindowEnd > drawnTo)
                {
                    // Right side exposed: the span to draw runs from the old right edge up to the
                    // new WindowEnd.
                    maxX = WindowEnd;
                    minX = drawnTo;
                    drawnTo = WindowEnd;
                }
                else
                    return false;
            }
            else
            {
                // First call or a disjoint window: the whole window is drawn and becomes the drawn
                // span.
                maxX = WindowEnd;
                minX = WindowStart;
                DrawnOnce = true;
                drawnFrom = WindowStart;
                drawnTo = WindowEnd;
            }
            k = 0;
            if (curX < 0)
                curX = 0;
            // Jumps forward whole steps to the first line at or past minX. Example: minX 250, curX
            // 0, unitSize 100 gives k 3, so curX becomes 300 and curLine 4.
            if (curX < minX || WindowStart > drawnTo || WindowEnd < drawnFrom)
            {
                k = (int)Math.Ceiling((minX - curX) / unitSize);
                curX += k * unitSize;
                // The date moves by the same k steps, computed in milliseconds, so it stays
                // matched to curX.
                curDate = curDate + TimeSpan.FromMilliseconds(timeStep.TotalMilliseconds * k);
                curLine = k + 1;
            }
            // True tells the subclass to draw lines from curX up to maxX.
            return true;
        }

        /// <summary>
        /// Width of text laid out left to right in the current culture, used to space time-axis
        /// labels; the brush plays no part in the width.
        /// </summary>
        public static double MeasureTextWidth(string text, FontFamily fontFamily, FontStyle fontStyle, FontWeight fontWeight, FontStretch fontStretch, double fontSize)
        {
            var formattedText = new FormattedText(text, System.Globalization.CultureInfo.CurrentCulture, FlowDirection.LeftToRight, new Typeface(fontFamily, fontStyle, fontWeight, fontStretch), fontSize, Brushes.Black);
            return formattedText.Width;
        }
    }

    /// <summary>
    /// Draws the labelled time axis, and only when the owning control's Name equals
    /// TimeLine.TimeAxis; for any other control it draws nothing and returns false.
    /// </summary>
    public class TimelineTimeGrid : TimelineGrid
    {
        private TimeLineControl sender;

        /// <summary>
        /// The delimiter line, created on the first DrawDelimiterLine call and only moved or
        /// resized after that.
        /// </summary>
        public Line Line { get; set; }

        public TimelineTimeGrid(TimeLineControl sender)
        {
            this.sender = sender;
        }

        public override bool DrawIncrementLines(Canvas grid, DateTime firstLineDate, double firstLineDistance, TimeSpan timeStep, double unitSize, Brush brush, int majorEvery = 0, bool d = false)
        {
            if (sender.Name == TimeLine.TimeAxis)
            {
                // Taken before the base call, which sets DrawnOnce, so a first pass can be told
                // from a later one.
                var first = !DrawnOnce;
                if (base.DrawIncrementLines(grid, firstLineDate, firstLineDistance, timeStep, unitSize, brush, majorEvery, d))
                {
                    // This sample label for firstLineDate is built only to measure label width and
                    // is never added to the canvas.
                    var textBlock = new TextBlock();
                    textBlock.Foreground = Brushes.Black;
                    if (date)                    
                        textBlock.Text = firstLineDate.ToString("yyyy-MM-dd");                    
                    else
                    {
                        if (miliseconds)
                            textBlock.Text = firstLineDate.ToString("HH:mm:ss.fff");
                        else if (seconds)
                            textBlock.Text = firstLineDate.ToString("HH:mm:ss");
                        else textBlock.Text = firstLineDate.ToString("HH:mm");
                    }
                    double textWidth = MeasureTextWidth(textBlock.Text, textBlock.FontFamily, textBlock.FontStyle, textBlock.FontWeight, textBlock.FontStretch, textBlock.FontSize);
                    // Number of line gaps one label covers, plus one; example: a 60 px label with
                    // 25 px steps gives 2 + 1 = 3, so labels land on every fourth line.
                    var textMargin = (int)(textWidth / unitSize) + 1;

                    // Starting at textMargin lets the first line of a first pass take a label.
                    int linesSinceLabel = textMargin;
                    int iterator = 0;

                    // On a later pass, delays the first label so that labels fall every
                    // textMargin + 1 lines counted from the first line, as in the first pass.
                    // Example: k 5 and textMargin 3 give iterator 3, so line 8 gets the first label.
                    if (k > 0) iterator = (textMargin + 1 - k % (textMargin + 1)) % (textMargin + 1);

                    // A later pass wider than 4000 px draws no lines and no delimiter, and the next
                    // pass starts over.
                    if (!first && maxX - curX > 4000) { DrawnOnce = false; return false; }

                    while (curX < maxX)
                    {
                        // When steps are at least four times MinimumUnitWidth, every line gets a
                        // label.
                        if ((linesSinceLabel >= textMargin && iterator == 0) || (unitSize >= 4 * MinimumUnitWidth))
                        {
                            var label = new TextBlock();
                            if (date)                            
                                label.Text = curDate.ToString("yyyy-MM-dd");                            
                            else
                            {
                                if (miliseconds)
                                    label.Text = curDate.ToString("HH:mm:ss.fff");
                                else if (seconds)
                                    label.Text = curDate.ToString("HH:mm:ss");
                                else label.Text = curDate.ToString("HH:mm");
                            }
                            label.Foreground = Brushes.Black;
                            label.Background = Brushes.GhostWhite;
                            grid.Children.Add(label);
                            // Centres the label on its line; z-index 10 keeps it above the grid
                            // lines (1) and below the delimiter (100).
                            Canvas.SetLeft(label, curX - textWidth / 2);
                            Panel.SetZIndex(label, 10);
                            linesSinceLabel = 0;
                        }
                        else linesSinceLabel++;
                        // Rounding to whole pixels, together with the aliased edges set in
                        // DrawLine, keeps the 1 px lines sharp.
                        DrawLine(grid, curDate, brush, majorEvery, Math.Round(curX, 0), curLine, -1, 1);
                        curX += unitSize;
                        curDate += timeStep;
                        curLine++;
                        if (iterator > 0) iterator--;
                    }
                }
                // Also reached when the base call found nothing new, so the delimiter is updated
                // even when no lines are added.
                if (Height > 0)
                    DrawDelimiterLine(grid);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Adds a 2 px black horizontal line one pixel above the canvas bottom on the first call,
        /// then adjusts only its position and length.
        /// </summary>
        public void DrawDelimiterLine(Canvas grid)
        {
            double widthEnd;
            if (Line == null)
            {
                // When EndDate is not after StartDate, the line just reaches maxX.
                if ((EndDate - StartDate).TotalHours > 0)
                {
                    // Width is the whole timeline or maxX, whichever is larger, capped at 250000
                    // px; a capped line is centred on the window middle, so a window from 1000 to
                    // 2000 puts it at -123500, reaching 126500.
                    if (Math.Max((EndDate - StartDate).TotalHours * UnitSize, maxX) > 250000)
                        widthEnd = 250000;
                    else widthEnd = Math.Max((EndDate - StartDate).TotalHours * UnitSize, maxX);
                }
                else
                    widthEnd = maxX;
                var line = new Line { StrokeThickness = 2, Stroke = Brushes.Black };
                line.X1 = 0;
                line.X2 = widthEnd;
                line.Y1 = Height - 1;
                line.Y2 = Height - 1;
                grid.Children.Add(line);
                if (widthEnd == 250000) Canvas.SetLeft(line, (WindowEnd + WindowStart) / 2 - 125000);
                else Canvas.SetLeft(line, 0);
                Panel.SetZIndex(line, 100);
                Line = line;
            }
            else
            {
                // With NaN window bounds the line stretches to the whole timeline; with an
                // infinite UnitSize that width would be infinite, so maxX is used, and a width of
                // 0 or less leaves the line as it is.
                if (double.IsNaN(WindowStart) || double.IsNaN(WindowEnd))
                {
                    double endX = Math.Max((EndDate - StartDate).TotalHours * UnitSize, maxX);
                    if (double.IsInfinity(UnitSize))
                    {
                        Line.X2 = maxX;
                    }
                    else if (endX > 0)
                    {
                        Line.X2 = endX;
                    }
                }
                else
                {
                    // Otherwise the line spans exactly the visible window.
                    Line.X2 = WindowEnd - WindowStart;
                    Canvas.SetLeft(Line, WindowStart);
                }
            }
        }

        /// <summary>
        /// Draws a 1 px vertical line from y 2 down to Height at curX, with a tooltip showing its
        /// date, and returns it.
        /// </summary>
        public override Line DrawLine(Canvas grid, DateTime curDate, Brush brush, int majorEvery, double curX, int curLine, int thicknes = -1, int zIndex = 1)
        {
            var line = new Line();
            line.ToolTip = curDate.ToString("yyyy-M-d HH:mm:ss");
            line.SnapsToDevicePixels = true;
            line.SetValue(RenderOptions.EdgeModeProperty, EdgeMode.Aliased);
            line.StrokeThickness = 1;
            line.Stroke = brush;
            line.X1 = 0;
            line.X2 = 0;
            line.Y1 = 2;
            line.Y2 = Height;
            grid.Children.Add(line);
            Canvas.SetLeft(line, curX);
            Panel.SetZIndex(line, zIndex);
            return line;
        }

        /// <summary>
        /// This overload always throws on the time axis.
        /// </summary>
        public override Line DrawLine(Canvas grid, DateTime curDate, Brush brush, double curX, int thicknes, int zIndex = 1)
        {
            throw new NotSupportedException();
        }
    }

    /// <summary>
    /// Draws unlabelled grid lines whose height comes from LineHeight and ChildrenCount, with no
    /// check of the owning control and no delimiter.
    /// </summary>
    public class TimelineFileGrid : TimelineGrid
    {
        /// <summary>
        /// Line heights below use LineHeight * (ChildrenCount - 2).
        /// </summary>
        public double LineHeight { get; set; }
        public int ChildrenCount { get; set; }

        public override bool DrawIncrementLines(Canvas grid, DateTime firstLineDate, double firstLineDistance, TimeSpan timeStep, double unitSize, Brush brush, int majorEvery = 0, bool d = false)
        {
            var first = !DrawnOnce;
            if (base.DrawIncrementLines(grid, firstLineDate, firstLineDistance, timeStep, unitSize, brush, majorEvery, d))
            {
                // As on the time axis, a later pass wider than 4000 px draws nothing, and the next
                // pass starts over.
                if (!first && maxX - curX > 4000) { DrawnOnce = false; return false; }

                while (curX < maxX)
                {
                    DrawLine(grid, curDate, brush, majorEvery, Math.Round(curX, 0), curLine, -1, 1);
                    curX += unitSize;
                    curDate += timeStep;
                    curLine++;
                }
            }

            // Returns true even when the base call found nothing new to draw; only the 4000 px
            // case returns false.
            return true;
        }

        public override Line DrawLine(Canvas grid, DateTime curDate, Brush brush, double curX, int thicknes, int zIndex = 1)
        {
            var line = new Line();
            line.ToolTip = curDate.ToString("yyyy-M-d HH:mm:ss");
            line.StrokeThickness = thicknes;
            line.Stroke = brush;
            line.X1 = 0;
            line.X2 = 0;
            // Y1 is the part of ExtentHeight beyond the rows' height, or 0, and Y2 is negative, so
            // the line reaches above its canvas origin; example: LineHeight 20, ChildrenCount 12
            // and ExtentHeight 500 give Y1 300 and Y2 -200.
            if (ExtentHeight > LineHeight * (ChildrenCount - 2))
                line.Y1 = ExtentHeight - LineHeight * (ChildrenCount - 2);
            else
                line.Y1 = 0;
            line.Y2 = -LineHeight * (ChildrenCount - 2);
            grid.Children.Add(line);
            Canvas.SetLeft(line, curX);
            Panel.SetZIndex(line, zIndex);
            return line;
        }

        public override Line DrawLine(Canvas grid, DateTime curDate, Brush brush, int majorEvery, double curX, int curLine, int thicknes = -1, int zIndex = 1)
        {
            var line = new Line();
            line.StrokeThickness = 1;
            line.SnapsToDevicePixels = true;
            line.SetValue(RenderOptions.EdgeModeProperty, EdgeMode.Aliased);
            line.Stroke = brush;
            line.X1 = 0;
            line.X2 = 0;
            line.Y1 = 0;
            // The line spans the rows' height or Height, whichever is larger; example: LineHeight
            // 20, ChildrenCount 12 and Height 150 give 200 px.
            line.Y2 = Math.Max(LineHeight * (ChildrenCount - 2), Height);
            grid.Children.Add(line);
            Canvas.SetLeft(line, curX);
            Panel.SetZIndex(line, zIndex);
            return line;
        }

        /// <summary>
        /// Read by the thicknes overload of DrawLine to set where its line starts.
        /// </summary>
        public double ExtentHeight { get; set; }
    }
}
