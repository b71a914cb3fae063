using Rendario.Infra.LogViewer.Classes;
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Rendario.Infra.LogViewer.Controls.Timeline
{
    /// <summary>
    /// One timeline row. It draws its Items as bars at x = (time - TimelineStart) in hours times
    /// UnitSize, only within WindowStart..WindowEnd, and redraws when these values change. The
    /// values are plain properties, so TimeLine may read LogFile from a worker thread.
    /// </summary>
    public class TimeLineControl : Canvas
    {
        private readonly List<Rectangle> bars = new List<Rectangle>();

        /// <summary>
        /// The time grid the row draws into itself; null on rows without one. A DrawnOnce of
        /// false makes the next draw start over.
        /// </summary>
        public TimelineGrid grid;

        /// <summary>
        /// Time at x = 0.
        /// </summary>
        public DateTime TimelineStart { get; set { field = value; Rescale(); } }

        /// <summary>
        /// Time at the row's end.
        /// </summary>
        public DateTime TimelineEnd { get; set { field = value; Rescale(); } }

        /// <summary>
        /// End of the last file's data.
        /// </summary>
        public DateTime LastFileEnd { get; set; }

        /// <summary>
        /// Left edge of the visible pixel range.
        /// </summary>
        public double WindowStart { get; set { field = value; DrawBackGround(); } }

        /// <summary>
        /// Right edge of the visible pixel range.
        /// </summary>
        public double WindowEnd { get; set { field = value; DrawBackGround(); } }

        /// <summary>
        /// Pixels per hour.
        /// </summary>
        public double UnitSize { get; set { field = value; Rescale(); } }

        /// <summary>
        /// Minimum drawn width of an interval.
        /// </summary>
        public double MinimumWidth { get; set { field = value; DrawBackGround(); } }

        /// <summary>
        /// Minimum width of one time grid step.
        /// </summary>
        public double MinimumUnitWidth { get; set { field = value; Rescale(); } }

        /// <summary>
        /// The time intervals drawn as bars.
        /// </summary>
        public List<Tuple<DateTime, DateTime>> Items { get; set { field = value; DrawBackGround(); } }

        /// <summary>
        /// Whether the row draws its time grid; setting it redraws the row.
        /// </summary>
        public bool DrawTimeGrid { get; set { field = value; DrawBackGround(); } }

        /// <summary>
        /// The row's file; null on the axis row.
        /// </summary>
        public VirtualLogFile LogFile { get; set; }

        /// <summary>
        /// Fill of the bars; no bars are drawn while it is null.
        /// </summary>
        protected virtual Brush BarBrush => null;

        /// <summary>
        /// Width in pixels of the whole timeline at the current UnitSize.
        /// </summary>
        public double GetWidth()
        {
            return (TimelineEnd - TimelineStart).TotalHours * UnitSize;
        }

        /// <summary>
        /// Redraws the row for the current window.
        /// </summary>
        public void DrawBackGround()
        {
            foreach (var bar in bars)
            {
                Children.Remove(bar);
            }
            bars.Clear();
            // Nothing can be placed before a zoom is known (an empty span gives an infinite one).
            if (!(UnitSize > 0) || double.IsInfinity(UnitSize))
            {
                return;
            }
            if (DrawTimeGrid && grid != null)
            {
                DrawGrid();
            }
            if (Items == null || BarBrush == null)
            {
                return;
            }
            foreach (var item in Items)
            {
                var start = (item.Item1 - TimelineStart).TotalHours * UnitSize;
                var end = Math.Max((item.Item2 - TimelineStart).TotalHours * UnitSize, start + MinimumWidth);
                // Clipped to the window, so a bar never grows to the full width at a high zoom.
                start = Math.Max(start, WindowStart);
                end = Math.Min(end, WindowEnd);
                if (end > start)
                {
                    var bar = new Rectangle { Fill = BarBrush, Width = end - start, Height = Math.Max(Height - 4, 0) };
                    Canvas.SetLeft(bar, start);
                    Canvas.SetTop(bar, 2);
                    Children.Add(bar);
                    bars.Add(bar);
                }
            }
        }

        /// <summary>
        /// Draws the time grid for the current window.
        /// </summary>
        protected virtual void DrawGrid()
        {
        }

        /// <summary>
        /// A new scale or start moves every position, so the grid starts over.
        /// </summary>
        private void Rescale()
        {
            if (grid != null)
            {
                grid.DrawnOnce = false;
            }
            DrawBackGround();
        }
    }
}
