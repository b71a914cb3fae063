using System.Windows.Media;

namespace Rendario.Infra.LogViewer.Controls.Timeline
{
    /// <summary>
    /// One file's row: its intervals as bars in ColorBrush, its usage in the tooltip.
    /// </summary>
    public class TimelineFileControl : TimeLineControl
    {
        /// <summary>
        /// Colour of the file's bars.
        /// </summary>
        public Brush ColorBrush { get; set { field = value; DrawBackGround(); } }

        /// <summary>
        /// The file's usage percent, shown in the row's tooltip.
        /// </summary>
        public double Usage { get; set { field = value; ToolTip = "Usage: " + value + " %"; } }

        protected override Brush BarBrush => ColorBrush;
    }
}
