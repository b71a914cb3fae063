/*
 * Each test writes log files with TestLogs into a folder that is disposed afterwards, and drives
 * LogFileReader directly. The tests check time-ordered merging of files, reopening a path, picking
 * up growth in a memory-mapped file, skipping lines that are not records, closing a file, per-file
 * figures and intervals, and VirtualMessageList rows across a refresh.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using Rendario.Infra.LogReader;
using Xunit;

namespace LogViewer.Tests
{
    public class LogFileReaderTests : IDisposable
    {
        private readonly TestLogs logs = new TestLogs();

        public void Dispose() => logs.Dispose();

        [Fact]
        public void TwoFilesAreMergedInTimeOrder()
        {
            var a = logs.Write("a.log", TestLogs.Line("10:00:00", "a1"), TestLogs.Line("10:00:02", "a2"), TestLogs.Line("10:00:04", "a3"));
            var b = logs.Write("b.log", TestLogs.Line("10:00:01", "b1"), TestLogs.Line("10:00:02", "b2"), TestLogs.Line("10:00:03", "b3"));
            var reader = new LogFileReader();
            reader.Open(a);
            reader.Open(b);

            // At the shared time 10:00:02, a2 precedes b2, the record of the file opened first.
            Assert.Equal(new[] { "a1", "b1", "a2", "b2", "b3", "a3" }, TestLogs.View(reader));
        }

        [Fact]
        public void OpeningAnOpenPathGivesTheSameFileAndAMissingPathNone()
        {
            var a = logs.Write("a.log", TestLogs.Line("10:00:00", "a1"));
            var reader = new LogFileReader();

            Assert.Same(reader.Open(a), reader.Open(a));
            // A missing path gives null instead of throwing.
            Assert.Null(reader.Open(Path.Combine(logs.Folder, "missing.log")));
        }

        [Fact]
        public void GrowingFileIsPickedUpKeepingCurrentAndTopMessages()
        {
            var a = logs.Write("a.log", TestLogs.Line("10:00:00", "a1"), TestLogs.Line("10:00:02", "a2"), TestLogs.Line("10:00:04", "a3"));
            var reader = new LogFileReader();
            // Memory mapping is switched on before the file is opened.
            reader.SetIsMemoryMapped(true);
            reader.Open(a);
            reader.Refresh(-1, -1);

            TestLogs.Append(a, TestLogs.Line("10:00:01", "late"), TestLogs.Line("10:00:05", "a4"));
            // The old current index (a3) and top index (a2) are passed in. The result gives their
            // new positions, wherever the earlier-timed "late" record lands.
            var result = reader.Refresh(2, 1);

            Assert.True(result.NewItemsAdded);
            Assert.True(result.HasChanges);
            Assert.Equal(5, result.NumOfMessages);
            Assert.Equal("a3", reader.GetMessage(result.NewCurrentIndex).Message);
            Assert.Equal("a2", reader.GetMessage(result.NewTopIndex).Message);

            var unchanged = reader.Refresh(result.NewCurrentIndex, result.NewTopIndex);
            Assert.False(unchanged.NewItemsAdded);
            // A refresh with nothing new appended reports neither new items nor changes.
            Assert.False(unchanged.HasChanges);
        }

        [Fact]
        public void PaddingMalformedLinesAndTheProfileLineAreNotMessages()
        {
            var text = "#profile Service\n" + TestLogs.Line("10:00:00", "a1") + "not a record\n"
                + "2026-01-01 10:00:01.000\tNoSuchType\t1\t0x1\tO\t1\t1\tbad type\n" + TestLogs.Line("10:00:02", "a2");
            var path = Path.Combine(logs.Folder, "padded.log");
            // 4096 zero bytes follow the text, as in a file reserved ahead of its writer. The
            // profile line, the loose text, and the record with an unknown type all yield no
            // message.
            File.WriteAllBytes(path, Encoding.UTF8.GetBytes(text).Concat(new byte[4096]).ToArray());
            var reader = new LogFileReader();
            var file = reader.Open(path);

            Assert.Equal(new[] { "a1", "a2" }, TestLogs.View(reader));
            Assert.Equal("Service", file.LogProfile.Name);

            // The writer goes on writing into the padding.
            using (var stream = new FileStream(path, FileMode.Open, FileAccess.Write, FileShare.ReadWrite))
            {
                // Writes at the end of the text, the start of the padding. The next view shows a3
                // without reopening the file.
                stream.Seek(Encoding.UTF8.GetByteCount(text), SeekOrigin.Begin);
                stream.Write(Encoding.UTF8.GetBytes(TestLogs.Line("10:00:03", "a3")));
            }
            Assert.Equal(new[] { "a1", "a2", "a3" }, TestLogs.View(reader));
        }

        [Fact]
        public void ClosedFileLeavesTheView()
        {
            var a = logs.Write("a.log", TestLogs.Line("10:00:00", "a1"));
            var b = logs.Write("b.log", TestLogs.Line("10:00:01", "b1"));
            var reader = new LogFileReader();
            reader.Open(a);
            var fileB = reader.Open(b);
            reader.Refresh(-1, -1);

            reader.Close(fileB);
            var result = reader.Refresh(1, 0);

            Assert.True(result.HasChanges);
            Assert.Equal(new[] { "a1" }, TestLogs.View(reader));
            // The old current row b1 is gone, and the new current index is 0, the only row left.
            Assert.Equal(0, result.NewCurrentIndex);
        }

        [Fact]
        public void MessageOutsideTheViewIsNull()
        {
            var reader = new LogFileReader();
            reader.Open(logs.Write("a.log", TestLogs.Line("10:00:00", "a1")));
            reader.Refresh(-1, -1);

            Assert.False(reader.GetMessage(0).IsNull);
            Assert.True(reader.GetMessage(-1).IsNull);
            // Indexes before the first row or past the last give a null message instead of
            // throwing.
            Assert.True(reader.GetMessage(1).IsNull);
        }

        [Fact]
        public void TimeIntervalsAreSplitOnlyWhenAsked()
        {
            var reader = new LogFileReader();
            var file = reader.Open(logs.Write("a.log", TestLogs.Line("10:00:00", "a1"), TestLogs.Line("10:00:05", "a2"),
                TestLogs.Line("11:00:00", "a3"), TestLogs.Line("11:00:01", "a4")));
            var empty = reader.Open(logs.Write("empty.log"));
            DateTime At(string time) => DateTime.Parse("2026-01-01 " + time);

            Assert.Equal(new[] { Tuple.Create(At("10:00:00"), At("11:00:01")) }, file.GetMessageTimeIntervals(false, TimeSpan.FromMinutes(1)));
            // Split at one minute, the 5 s gap stays inside one interval, while the gap of almost
            // an hour starts a new one.
            Assert.Equal(new[] { Tuple.Create(At("10:00:00"), At("10:00:05")), Tuple.Create(At("11:00:00"), At("11:00:01")) },
                file.GetMessageTimeIntervals(true, TimeSpan.FromMinutes(1)));
            // A file with no records gives no intervals.
            Assert.Empty(empty.GetMessageTimeIntervals(false, TimeSpan.FromMinutes(1)));
        }

        [Fact]
        public void FileFiguresCoverAllItsRecords()
        {
            var reader = new LogFileReader();
            var file = reader.Open(logs.Write("a.log", TestLogs.Line("10:00:03", "a1", originator: "X", pid: 5, tid: 6),
                TestLogs.Line("10:00:01", "a2", originator: "Y", pid: 5, tid: 7, type: "InfraLifecycle")));

            Assert.Equal(2, file.NumOfMessages);
            Assert.Equal(DateTime.Parse("2026-01-01 10:00:01"), file.MinDateTime);
            // Min and Max come from the record times, not the line order, since the first line is
            // the later one.
            Assert.Equal(DateTime.Parse("2026-01-01 10:00:03"), file.MaxDateTime);
            Assert.True(file.HasInfraLoggingMessages);
            // Originators and ids are grouped by message type: "Y" and the pair (5,7) belong to
            // the InfraLifecycle record only.
            Assert.Equal(new[] { "X" }, file.GetOriginatorsUniqueValues()[MessageType.StandardLogging]);
            Assert.Equal(new[] { Tuple.Create(5u, 7u) }, file.GetProcessThreadIDs()[MessageType.InfraLifecycle]);
            // FileSize equals the file's length on disk.
            Assert.Equal(new FileInfo(file.FileName).Length, file.FileSize);
        }

        [Fact]
        public void RowsKeepIdentityAndBookmarksAcrossAnAppendingRefresh()
        {
            var a = logs.Write("a.log", TestLogs.Line("10:00:00", "a1"), TestLogs.Line("10:00:01", "a2"));
            var reader = new LogFileReader();
            var list = new VirtualMessageList(reader);
            string changed = null;
            list.PropertyChanged += (s, e) => changed = e.PropertyName;
            reader.Open(a);
            list.SetCount(reader.Refresh(-1, -1).NumOfMessages);
            var row = list[1];
            row.IsBookmarked = true;

            TestLogs.Append(a, TestLogs.Line("10:00:02", "a3"));
            list.SetCount(reader.Refresh(1, 0).NumOfMessages);

            // Growing the list through SetCount raises PropertyChanged for Count.
            Assert.Equal("Count", changed);
            Assert.Equal(3, list.Count);
            // The row object at index 1 survives the refresh, so its bookmark stays with it and is
            // counted once.
            Assert.Same(row, list[1]);
            Assert.Equal(2, row.IndexEx);
            Assert.True(list[1].IsBookmarked);
            Assert.Equal(1, list.BookmarksCount);
            Assert.Equal(new[] { "a1", "a2", "a3" }, list.Cast<VirtualMessage>().Select(m => m.Data.Message));
        }
    }
}
