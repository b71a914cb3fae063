using System.Windows.Media;

namespace Rendario.Infra.LogViewer.Controls.Timeline
{
    /// <summary>
    /// The time axis row: draws the time grid lines and labels through a TimelineTimeGrid, which
    /// draws only while the row is named TimeLine.TimeAxis.
    /// </summary>
    public class TimelineTimeControl : TimeLineControl
    {
        private readonly TimelineTimeGrid timeGrid;

        public TimelineTimeControl()
        {
            timeGrid = new TimelineTimeGrid(this)
            {
                SecondsLineBrush = Brushes.Gray,
                MinuteLineBrush = Brushes.Gray,
                HourLineBrush = Brushes.Gray,
                DayLineBrush = Brushes.Gray
            };
            grid = timeGrid;
        }

        protected override void DrawGrid()
        {
            // The grid adds only what the window has moved past, so a full draw starts on an
            // empty row and builds the delimiter line again.
            if (!timeGrid.DrawnOnce)
            {
                Children.Clear();
                timeGrid.Line = null;
            }
            timeGrid.StartDate = TimelineStart;
            timeGrid.EndDate = TimelineEnd;
            timeGrid.UnitSize = UnitSize;
            timeGrid.MinimumUnitWidth = MinimumUnitWidth;
            timeGrid.WindowStart = WindowStart;
            timeGrid.WindowEnd = WindowEnd;
            timeGrid.DrawTimeLineGrid(this, Height);
        }
    }
}
