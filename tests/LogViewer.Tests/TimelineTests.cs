/*
 * Checks three small pieces of the timeline: the grab cursor resources, the undo-zoom history
 * stack and the date patterns accepted by the date search.
 */
using System;
using Rendario.Infra.LogViewer.Classes;
using Rendario.Infra.LogViewer.Properties;
using Xunit;

namespace LogViewer.Tests
{
    public class TimelineTests
    {
        [Fact]
        public void GrabCursorsShipAsCursorData()
        {
            // A .cur file starts with reserved 0 and type 2.
            Assert.Equal(new byte[] { 0, 0, 2, 0 }, Resources.grab[..4]);
            Assert.Equal(new byte[] { 0, 0, 2, 0 }, Resources.grabbing[..4]);
        }

        [Fact]
        public void UndoZoomPopsNewestFirstAndSkipsNearDuplicates()
        {
            var history = new HistoryStack();
            history.Push(1.0, 100);
            // This entry differs from the newest one by 0.0004 and 20, and the pops below show it
            // was never stored.
            history.Push(1.0004, 120);
            history.Push(2.0, 100);

            Assert.Equal(Tuple.Create(2.0, 100.0), history.Pop());
            Assert.True(history.IsUsed);
            Assert.Equal(Tuple.Create(1.0, 100.0), history.Pop());
            Assert.False(history.IsUsed);
        }

        [Fact]
        public void UndoZoomKeepsTheLast500Entries()
        {
            var history = new HistoryStack();
            // Pushes 501 entries with Item2 from 0 to 50000. The pops give 50000 down to 100, so
            // the oldest entry, 0, is the one dropped.
            for (int i = 0; i <= 500; i++)
            {
                history.Push(1.0, i * 100);
            }
            // A near-duplicate of the newest entry changes nothing.
            history.Push(1.0, 50010);

            for (int i = 500; i > 1; i--)
            {
                Assert.Equal(i * 100.0, history.Pop().Item2);
            }
            Assert.True(history.IsUsed);
            Assert.Equal(100.0, history.Pop().Item2);
            Assert.False(history.IsUsed);
        }

        [Fact]
        public void DateSearchPatternsGiveTheirWholePeriod()
        {
            // The end is the start of the next period, so a year gives one year and a minute gives
            // one minute.
            Assert.True(MathUtil.ParseDate("2014", out var start, out var end));
            Assert.Equal((new DateTime(2014, 1, 1), new DateTime(2015, 1, 1)), (start, end));
            Assert.True(MathUtil.ParseDate("2014-11-05 13:07", out start, out end));
            Assert.Equal((new DateTime(2014, 11, 5, 13, 7, 0), new DateTime(2014, 11, 5, 13, 8, 0)), (start, end));
            // A dotted, day-first date is rejected.
            Assert.False(MathUtil.ParseDate("05.11.2014", out _, out _));
        }
    }
}
