/*
 * Packages a reader RefreshResult with UI flags for refresh notifications. It exposes the old and
 * new current and top indexes and works out from them whether each one changed. The visible-row
 * count is stored only for ToString, which prints every value under short labels for tracing.
 */
using Rendario.Infra.LogReader;

namespace Rendario.Infra.LogViewer.Classes
{
    public class RefreshEventArgs
    {
        private readonly int numOfVisible;
        private readonly bool setDefaultCursor;
        private readonly bool forceAutoScroll;
        private readonly LogFileReader.RefreshResult refreshResult;

        public RefreshEventArgs(LogFileReader.RefreshResult refreshResult, int numOfVisible, bool setDefaultCursor = false, bool forceAutoScroll = false)
        {
            this.refreshResult = refreshResult;
            this.numOfVisible = numOfVisible;
            this.setDefaultCursor = setDefaultCursor;
            this.forceAutoScroll = forceAutoScroll;
        }

        public int NumOfMessages => refreshResult.NumOfMessages;

        public int OldCurrentIndex => refreshResult.OldCurrentIndex;

        public int NewCurrentIndex => refreshResult.NewCurrentIndex;

        /// <summary>
        /// True whenever the refresh moved the current index, for example from 10 to 12.
        /// </summary>
        public bool CurrentIndexChanged => refreshResult.NewCurrentIndex != refreshResult.OldCurrentIndex;

        public int OldTopIndex => refreshResult.OldTopIndex;

        public int NewTopIndex => refreshResult.NewTopIndex;

        public bool TopIndexChanged => refreshResult.NewTopIndex != refreshResult.OldTopIndex;

        public bool NewItemsAdded => refreshResult.NewItemsAdded;

        public bool HasChanges => refreshResult.HasChanges;

        public bool SetDefaultCursor => setDefaultCursor;

        public bool ForceAutoScroll => forceAutoScroll;

        public override string ToString()
        {
            // Labels follow the argument order: OC/NC old and new current index, OT/NT old and new
            // top index, NV visible count, NM message count, New items added, DC default cursor,
            // FAS forced auto-scroll.
            return string.Format("OC={0} NC={1} OT={2} NT={3} NV={4} NM={5} New={6} DC={7} FAS={8}",
                       refreshResult.OldCurrentIndex, refreshResult.NewCurrentIndex, refreshResult.OldTopIndex, refreshResult.NewTopIndex,
                       numOfVisible, refreshResult.NumOfMessages, refreshResult.NewItemsAdded, setDefaultCursor, forceAutoScroll);
        }
    }

}
