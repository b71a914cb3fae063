/*
 * Drives the viewer's filter and refresh code without a window, over a four-line log that the
 * constructor writes for each test. Tests build filters from command-line switches, the filter
 * dialog model, category masks and the time filter. They apply them through a FilterSpec and
 * LogFileReader.SetFilter, then read back which message texts remain after a refresh. The Ui class
 * stands in for the index provider and logger that the updater needs, and it gathers reported
 * errors.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using Rendario.Infra.LogReader;
using Rendario.Infra.LogViewer;
using Rendario.Infra.LogViewer.Classes;
using Rendario.Infra.LogViewer.Interfaces;
using Xunit;

namespace LogViewer.Tests
{
    /// <summary>
    /// The viewer's WPF-free filter paths, joined as the program joins them.
    /// </summary>
    public class ViewerFilterTests : IDisposable
    {
        private readonly TestLogs logs = new TestLogs();
        private readonly string path;

        public ViewerFilterTests()
        {
            // These are the four messages the tests select by text: Disk full (severity 4,
            // category 0x80, Disk, pid 10, tid 1), disk check (1, 0x02, Disk, 10, 2), Net down (4,
            // 0x200, Net, 20, 1) and Net up (1, 0x80, Net, 20, 1).
            path = logs.Write("app.log",
                TestLogs.Line("10:00:00", "Disk full", severity: 4, category: 0x80, originator: "Disk", pid: 10, tid: 1),
                TestLogs.Line("10:00:01", "disk check", severity: 1, category: 0x02, originator: "Disk", pid: 10, tid: 2),
                TestLogs.Line("10:00:02", "Net down", severity: 4, category: 0x200, originator: "Net", pid: 20, tid: 1),
                TestLogs.Line("10:00:03", "Net up", severity: 1, category: 0x80, originator: "Net", pid: 20, tid: 1));
        }

        public void Dispose() => logs.Dispose();

        /// <summary>
        /// Answers GetCurrentIndex with an index while HasOpenFiles is set and with
        /// CurrentIndexEventArgs.Empty otherwise. It collects each formatted error so tests can
        /// check that none was reported.
        /// </summary>
        private sealed class Ui : ICurrentIndexProvider, IUiLogger
        {
            public bool HasOpenFiles = true;
            public List<string> Errors = new List<string>();

            public CurrentIndexEventArgs GetCurrentIndex() => HasOpenFiles ? new CurrentIndexEventArgs(0, 0, 10) : CurrentIndexEventArgs.Empty;
            public void ReportError(string format, params object[] parameters) => Errors.Add(string.Format(format, parameters));
            public void ReportInfo(string format, params object[] parameters) { }
        }

        /// <summary>
        /// The command-line start of MainWindowViewModel.OnLoad: files to open, then one starting
        /// filter per file in the filter spec, applied to the reader.
        /// </summary>
        private string[] StartWith(params string[] args)
        {
            var reader = new LogFileReader();
            var spec = new FilterSpec();
            // app.log is added after the switches, so every call opens it, and the switches
            // themselves yield no files.
            var files = CommandLineManager.ProcessFilesToOpen(args.Append(path).ToArray()).Select(reader.Open).ToList();
            var start = CommandLineManager.InitStartingFilter(args);
            foreach (var file in files)
            {
                spec[file] = start.CreateFilter(file.GetOriginatorsUniqueValues(), file.GetProcessThreadIDs());
            }
            reader.SetFilter(spec);
            return TestLogs.View(reader);
        }

        [Fact]
        public void FilesToOpenComeFromPathsFoldersAndWildcards()
        {
            var sub = Directory.CreateDirectory(Path.Combine(logs.Folder, "sub")).FullName;
            var nested = logs.Write("sub/nested.log", TestLogs.Line("10:00:00", "n"));
            logs.Write("other.txt", "x");

            // Switches are skipped, and a folder gives the file inside it. A wildcard matches
            // app.log but not other.txt, and -files= splits a semicolon list and keeps its order.
            Assert.Equal(new[] { path }, CommandLineManager.ProcessFilesToOpen(new[] { path, "-proc=1" }));
            Assert.Equal(new[] { nested }, CommandLineManager.ProcessFilesToOpen(new[] { sub }));
            Assert.Equal(new[] { path }, CommandLineManager.ProcessFilesToOpen(new[] { Path.Combine(logs.Folder, "a*.log") }));
            Assert.Equal(new[] { nested, path }, CommandLineManager.ProcessFilesToOpen(new[] { "-files=" + nested + ";" + path }));

            // A pattern with a name prefix and no directory is searched in the current directory.
            var cwd = Directory.GetCurrentDirectory();
            // The current directory is process-wide, so the finally block restores it.
            Directory.SetCurrentDirectory(logs.Folder);
            try
            {
                Assert.Equal(new[] { path }, CommandLineManager.ProcessFilesToOpen(new[] { "a*.log" }).Select(Path.GetFullPath));
            }
            finally
            {
                Directory.SetCurrentDirectory(cwd);
            }
        }

        [Fact]
        public void CommandLineSwitchesLeaveExactlyTheSelectedMessages()
        {
            Assert.Equal(4, StartWith().Length);
            // Error keeps Disk full and Net down, and Startup (0x80) then leaves only Disk full.
            Assert.Equal(new[] { "Disk full" }, StartWith("-severity=Error", "-cat=CAT_STARTUP"));
            // A negated category is removed, also when it was not named before.
            Assert.Equal(new[] { "Net down" }, StartWith("-severity=Error", "-cat=CAT_COMMUNICATION;-CAT_STARTUP"));
            Assert.Equal(new[] { "Net down", "Net up" }, StartWith("-proc=20"));
            Assert.Equal(new[] { "Disk full", "disk check" }, StartWith("-origin=Disk"));
            // DISK matches both Disk messages, so include matching ignores case.
            Assert.Equal(new[] { "Disk full", "disk check" }, StartWith("-include=DISK"));
            // Excluding ^d also removes Disk full, so the regex ignores case too.
            Assert.Equal(new[] { "Net down", "Net up" }, StartWith("-exclude=RegEx:^d"));
            // Include keeps Net down and Net up, and then exclude drops Net up.
            Assert.Equal(new[] { "Net down" }, StartWith("-include=Net", "-exclude=up"));
        }

        [Fact]
        public void FilterDialogModelHidesTheUnselectedOriginatorAndProcess()
        {
            var reader = new LogFileReader();
            var spec = new FilterSpec();
            var file = reader.Open(path);
            // The dialog model edits the SimpleLogFilter that the spec holds for this file, so
            // SetFilter on the same spec applies the edits.
            var edit = new SimpleFileFilter(file, spec.GetLogFilterT<SimpleLogFilter>(file));

            edit.UpdateOriginatorsFilters(new HashSet<string> { "Disk" }, new HashSet<string> { "Net" });
            // Only the Disk originator and only process 20 are left, and no message has both, so
            // the view is empty.
            edit.UpdateProcessThreadsFilter(new HashSet<uint> { 20 }, new HashSet<uint> { 10 },
                new HashSet<Tuple<uint, uint>>(), new HashSet<Tuple<uint, uint>>());
            reader.SetFilter(spec);
            Assert.Empty(TestLogs.View(reader));

            // Both processes are back but thread 2 of process 10 is cleared. With the originator
            // still Disk, disk check goes and Disk full stays.
            edit.UpdateProcessThreadsFilter(new HashSet<uint> { 10, 20 }, new HashSet<uint>(),
                new HashSet<Tuple<uint, uint>>(), new HashSet<Tuple<uint, uint>> { Tuple.Create(10u, 2u) });
            reader.SetFilter(spec);
            Assert.Equal(new[] { "Disk full" }, TestLogs.View(reader));
        }

        [Fact]
        public void FilterDialogModelReadsEachFilesOwnMessageFilter()
        {
            var file = new LogFileReader().Open(path);
            var filter = CommandLineManager.InitStartingFilter(new[] { "-include=Net" })
                .CreateFilter(file.GetOriginatorsUniqueValues(), file.GetProcessThreadIDs());
            Assert.Equal("", new SimpleFileFilter(file, new SimpleLogFilter()).MessageFilter.Pattern);
            // A fresh filter has an empty pattern, and an -include switch shows up as its text.
            Assert.Equal("Net", new SimpleFileFilter(file, filter).MessageFilter.Pattern);

            // As the timeline's time filter wraps it.
            filter.ApplicationMsgFilter = new BinaryExpression(new DateTimeFilter(DateTime.MinValue, DateTime.MaxValue, FilterType.Content),
                BinaryOperator.And, filter.ApplicationMsgFilter, FilterType.Content);
            // The pattern is still found under the And with the time filter.
            Assert.Equal("Net", new SimpleFileFilter(file, filter).MessageFilter.Pattern);
        }

        [Fact]
        public void CategoryBoxIsCheckedMixedOrClearedByTheMasksHoldingIt()
        {
            // Each mask covers severity 4 only and differs only in the category bits it holds.
            CategoryMasks Masks(uint categories) => new CategoryMasks(new SeverityCategoryFilter(new uint[] { 4 }, uint.MaxValue, categories), new uint[] { 4 }, uint.MaxValue);
            var boxes = new CategoriesCollection(new[] { new KeyValuePair<uint, string>(uint.MaxValue, "All"),
                new KeyValuePair<uint, string>(0x80, "Startup"), new KeyValuePair<uint, string>(0x200, "Communication") },
                new[] { Masks(0x280), Masks(0x200) });

            // No mask holds every bit, so All is false. 0x80 is in the 0x280 mask only, so Startup
            // is mixed. 0x200 is in both masks, so Communication is checked.
            Assert.Equal(new bool?[] { false, null, true },
                boxes.BindingSource.Cast<CategoriesCollection.CategoryItem>().Select(item => item.State));
        }

        [Fact]
        public void ExcludingACategoryHidesItForTheMessagesSeverities()
        {
            var reader = new LogFileReader();
            var spec = new FilterSpec();
            var file = reader.Open(path);
            var masks = spec.GetLogFilterT<SimpleLogFilter>(file).LoggingFilters.CategoryMasks;

            // As the Properties dialog does for "Disk full": Error, category Startup.
            masks.AdjustMask(4, 0x80, false);
            // The adjusted mask is saved into the file's filter before the spec is applied.
            masks.Save();
            reader.SetFilter(spec);

            // Net up also has category 0x80 but severity 1, so only Disk full goes.
            Assert.Equal(new[] { "disk check", "Net down", "Net up" }, TestLogs.View(reader));
        }

        [Fact]
        public void TimeFilterKeepsOtherCriteriaAndDeleteFiltersDropsThem()
        {
            var ui = new Ui();
            var vm = new MainWindowViewModel(null, null, null, new string[0], new LogViewerSettings());
            var manager = vm.LogManager;
            // Starts the updater thread, which the finally block stops whatever the asserts do.
            manager.RunUpdaterThread(new UiUpdater(ui, manager, ui));
            try
            {
                var file = manager.LogFileReader.Open(path);
                manager.LogFileList.Add(new VirtualLogFile(file));
                manager.FilterSpec[file] = CommandLineManager.InitStartingFilter(new[] { "-exclude=full" })
                    .CreateFilter(file.GetOriginatorsUniqueValues(), file.GetProcessThreadIDs());
                DateTime At(string time) => DateTime.Parse("2026-01-01 " + time);

                // The range 10:00:00 to 10:00:02 includes its end, since Net down at 10:00:02
                // shows, and the -exclude=full switch still removes Disk full.
                vm.SetTimefilter(At("10:00:00"), At("10:00:02"));
                Assert.Equal(new[] { "disk check", "Net down" }, TestLogs.View(manager.LogFileReader));

                // The new range replaces the old one instead of narrowing it, since Net up at
                // 10:00:03 comes back.
                vm.SetTimefilter(At("10:00:02"), At("10:00:03"));
                Assert.Equal(new[] { "Net down", "Net up" }, TestLogs.View(manager.LogFileReader));

                vm.DeleteFilters(At("10:00:00"), At("10:00:01"));
                // Disk full is back, so the exclude switch is gone and only the time filter
                // remains.
                Assert.Equal(new[] { "Disk full", "disk check" }, TestLogs.View(manager.LogFileReader));
                Assert.IsType<DateTimeFilter>(manager.FilterSpec[file].ApplicationMsgFilter);

                // A filter of one plain condition is kept under the time filter as well.
                manager.FilterSpec[file] = new LogFilter { ApplicationMsgFilter = new MessageTextFilter("net") };
                vm.SetTimefilter(At("10:00:00"), At("10:00:02"));
                // net matches Net down inside the range, while Net up at 10:00:03 falls outside
                // it.
                Assert.Equal(new[] { "Net down" }, TestLogs.View(manager.LogFileReader));
            }
            finally
            {
                vm.StopUpdaterThread();
            }
            Assert.Empty(ui.Errors);
        }

        [Fact]
        public void RefreshReadsNewLinesAfterATimeSliderDrag()
        {
            var ui = new Ui();
            var vm = new MainWindowViewModel(null, null, null, new string[0], new LogViewerSettings());
            var manager = vm.LogManager;
            var reader = manager.LogFileReader;
            manager.RunUpdaterThread(new UiUpdater(ui, manager, ui));
            try
            {
                manager.LogFileList.Add(new VirtualLogFile(reader.Open(path)));
                // The slider's mouse down suspends, a drag sets the time filter, mouse up resumes.
                vm.SuspendRefresh(true);
                Thread.Sleep(200);
                // The range 10:00:01 to 10:00:09 keeps disk check, Net down and Net up, three
                // messages.
                vm.SetTimefilter(DateTime.Parse("2026-01-01 10:00:01"), DateTime.Parse("2026-01-01 10:00:09"));
                vm.ResumeRefresh();
                // The count is polled for up to five seconds because the reader is refreshed by
                // the updater thread, not by this one.
                Assert.True(SpinWait.SpinUntil(() => reader.NumOfMessages == 3, 5000));

                // F5 rereads the file.
                TestLogs.Append(path, TestLogs.Line("10:00:04", "Net check"));
                manager.SetAutoRefresh(false);
                Assert.True(SpinWait.SpinUntil(() => reader.NumOfMessages == 4, 5000));
            }
            finally
            {
                vm.StopUpdaterThread();
            }
            Assert.Empty(ui.Errors);
        }

        [Fact]
        public void CopiedMessagesAreSortedByTimeWithTheVisibleColumnsInHeaderOrder()
        {
            var reader = new LogFileReader();
            reader.Open(path);
            var list = new VirtualMessageList(reader);
            list.SetCount(reader.Refresh(-1, -1).NumOfMessages);
            var headers = new LogHeaderList();
            headers.SetDefaultColumnHeader();
            foreach (var header in headers)
            {
                // Only Message, Severity and ProcessID stay visible, and Message is moved to the
                // first column.
                header.IsVisible = header.ColumnType == LogHeaderColumnType.Message || header.ColumnType == LogHeaderColumnType.Severity
                    || header.ColumnType == LogHeaderColumnType.ProcessID;
            }
            headers.Move(headers.IndexOf(headers.First(h => h.ColumnType == LogHeaderColumnType.Message)), 0);

            // The selection is given newest first, yet the text starts with Disk full at 10:00:00,
            // which shows the sort by time.
            var text = LogMessagesSaver.GetSelectedListViewItem(new[] { list[2], list[0] }, headers);

            // Message, three hidden columns, Severity, five hidden, ProcessID, ThreadID hidden.
            Assert.Equal("Disk full\t\t\t\tError\t\t\t\t\t\t10\t\t" + Environment.NewLine
                + "Net down\t\t\t\tError\t\t\t\t\t\t20\t\t" + Environment.NewLine, text);
        }

        [Fact]
        public void RefreshRaisesTheEventsWithTheReadersCounts()
        {
            var ui = new Ui();
            var manager = new LogManager();
            manager.LogFileReader.Open(path);
            var updater = new UiUpdater(ui, manager, ui);
            var seen = new List<string>();
            updater.RefreshManagerEvent += e => seen.Add("manager " + e.NumOfMessages);
            updater.RefreshListEvent += e => seen.Add("list " + e.NumOfMessages);
            updater.RefreshTimelineEvent += e => seen.Add("timeline " + e.NumOfMessages);
            updater.EndRefreshEvent += (s, e) => seen.Add("end");

            updater.RunRefresh(true, false, true);
            // With an open file, the manager, list and timeline events fire in that order with all
            // four messages, and no end event is raised.
            Assert.Equal(new[] { "manager 4", "list 4", "timeline 4" }, seen);

            seen.Clear();
            ui.HasOpenFiles = false;
            updater.RunRefresh(true, false, true);
            // With no open files the index is Empty, and only the end event is raised.
            Assert.Equal(new[] { "end" }, seen);
        }
    }
}
