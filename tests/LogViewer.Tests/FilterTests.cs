/*
 * Each test opens the same four-record log, applies filters through ViewWith or the reader, and
 * compares the visible message texts in time order. The last record, "infra state", is an
 * infrastructure message: it answers only to InfrastructureMsgFilter and passes whenever that is
 * null, which is why it shows up in most expected results. The later tests cover FilterSpec
 * entries kept across a reopen, Find's bounds and regex errors, and RegexValidator.
 */
using System;
using System.Collections.Generic;
using Rendario.Infra.LogReader;
using Xunit;

namespace LogViewer.Tests
{
    public class FilterTests : IDisposable
    {
        private readonly TestLogs logs = new TestLogs();
        private readonly LogFileReader reader = new LogFileReader();
        private readonly LogFile file;

        public FilterTests()
        {
            // Records run 10:00:00 to 10:00:03, so view index 0 is "Disk full" and index 3 is
            // "infra state". The Find test relies on these positions.
            file = reader.Open(logs.Write("a.log",
                TestLogs.Line("10:00:00", "Disk full", severity: 4, category: 0x80, originator: "Disk", pid: 10, tid: 1),
                TestLogs.Line("10:00:01", "disk check", severity: 1, category: 0x02, originator: "Disk", pid: 10, tid: 2),
                TestLogs.Line("10:00:02", "Net down", severity: 8, category: 0x200, originator: "Net", pid: 20, tid: 1),
                TestLogs.Line("10:00:03", "infra state", severity: 2, category: 0x01, originator: "Core", pid: 30, tid: 1, type: "InfraStateTracking")));
        }

        public void Dispose() => logs.Dispose();

        /// <summary>
        /// With infrastructure left null, infrastructure messages are not filtered at all.
        /// </summary>
        private string[] ViewWith(FilterExpression application, FilterExpression infrastructure = null)
        {
            file.SetFilter(new LogFilter { ApplicationMsgFilter = application, InfrastructureMsgFilter = infrastructure });
            return TestLogs.View(reader);
        }

        [Fact]
        public void SeverityPassesOnlyThroughAMaskSharingABitWithTheCategories()
        {
            var filter = new SeverityCategoryFilter(new uint[] { 8, 4, 2, 1 }, 0xFFFFFFFF, 0xFFFFFFFF);
            // "Disk full" has category 0x80, which shares no bit with 0x02, so it drops out.
            filter[4] = 0x02;
            filter.Masks[1] = 0;

            // "Net down" (severity 8, category 0x200) meets a full mask, and "infra state" is
            // outside this application filter; both disk records fail.
            Assert.Equal(new[] { "Net down", "infra state" }, ViewWith(filter));
            // 15 is 8 | 4 | 2 | 1, the OR of the severities given, unchanged by the mask edits.
            Assert.Equal(15u, filter.AllSeveritiesMask);
        }

        [Fact]
        public void OriginatorAndProcessThreadExcludeSetsHideTheirMessages()
        {
            var originators = new OriginatorFilter(FilterType.Exclude);
            originators.Add(new HashSet<string> { "Disk", "Net" });
            originators.Remove(new HashSet<string> { "Net" });
            // Removing "Net" from the set leaves only "Disk" excluded, which hides both Disk
            // records.
            Assert.Equal(new[] { "Net down", "infra state" }, ViewWith(originators));

            var threads = new ProcessThreadFilter(FilterType.Exclude);
            threads.AddProcessThreadIDs(new HashSet<Tuple<uint, uint>> { Tuple.Create(10u, 2u) });
            threads.AddProcessIDs(new HashSet<uint> { 20 });
            // "disk check" is pid 10 thread 2, and "Net down" is pid 20, so both hide. "Disk full"
            // (10,1) stays because only that one pair of pid 10 was excluded.
            Assert.Equal(new[] { "Disk full", "infra state" }, ViewWith(threads));
        }

        [Fact]
        public void IncludeSetsConstrainOnlyWhenNotEmpty()
        {
            var threads = new ProcessThreadFilter(FilterType.Include);
            // An empty include set passes all four records.
            Assert.Equal(4, ViewWith(threads).Length);

            threads.ProcessIDs = new HashSet<uint> { 10, 20 };
            threads.ProcessThreadIDs = new HashSet<Tuple<uint, uint>> { Tuple.Create(10u, 2u) };
            // "Disk full" (10,1) drops out even though pid 10 is listed, while "Net down" (20,1)
            // passes. Passing the same filter for infrastructure as well also removes "infra
            // state" (pid 30).
            Assert.Equal(new[] { "disk check", "Net down" }, ViewWith(threads, threads));

            var originators = new OriginatorFilter(FilterType.Include);
            originators.Add(new HashSet<string> { "Net" });
            Assert.Equal(new[] { "Net down", "infra state" }, ViewWith(originators));
        }

        [Fact]
        public void TextFiltersIncludeExcludeCaseAndRegex()
        {
            Assert.Equal(new[] { "Disk full", "disk check", "infra state" }, ViewWith(new MessageTextFilter("DISK", false, false, FilterType.Include)));
            Assert.Equal(new[] { "Disk full", "infra state" }, ViewWith(new MessageTextFilter("Disk", true, false, FilterType.Infra)));
            Assert.Equal(new[] { "Net down", "infra state" }, ViewWith(new MessageTextFilter("disk", false, false, FilterType.Exclude)));
            Assert.Equal(new[] { "disk check", "Net down", "infra state" }, ViewWith(new MessageTextFilter("^D", true, true, FilterType.Formatted)));
            // An empty pattern passes everything.
            Assert.Equal(4, ViewWith(new MessageTextFilter(string.Empty)).Length);
            // The case-insensitive "e" matches the originator "Net" but not "Disk"; "infra state"
            // passes unfiltered.
            Assert.Equal(new[] { "Net down", "infra state" }, ViewWith(new OriginatorTextFilter("e", false, false, FilterType.Include)));
        }

        [Fact]
        public void TextFilterReportsAChangedPatternOnce()
        {
            var filter = new MessageTextFilter("a", false, false, FilterType.Include);
            filter.Pattern = "a";
            // Setting the pattern to the value it already has does not count as a change.
            Assert.False(filter.IsUpdated);
            filter.UseRegex = true;
            Assert.True(filter.IsUpdated);
            // Reading IsUpdated clears it, so a change is reported once.
            Assert.False(filter.IsUpdated);
        }

        [Fact]
        public void DateRangeIncludesBothEnds()
        {
            var range = new DateTimeFilter(DateTime.Parse("2026-01-01 10:00:01"), DateTime.Parse("2026-01-01 10:00:02"), FilterType.Content);
            var both = new BinaryExpression(range, BinaryOperator.And, new MessageTextFilter("net", false, false, FilterType.Include), FilterType.Content);

            // Both ends are kept: 10:00:01 and 10:00:02 pass, and "infra state" at 10:00:03 falls
            // out because the range is also its filter.
            Assert.Equal(new[] { "disk check", "Net down" }, ViewWith(range, range));
            Assert.Equal(new[] { "Net down" }, ViewWith(both, both));
        }

        [Fact]
        public void ApplicationAndInfrastructureMessagesHaveTheirOwnFilter()
        {
            var none = new MessageTextFilter("nothing", false, false, FilterType.Include);

            Assert.Equal(new[] { "infra state" }, ViewWith(none));
            Assert.Equal(new[] { "Disk full", "disk check", "Net down" }, ViewWith(null, none));
            // A LogFilter with neither expression set counts as empty.
            Assert.True(new LogFilter().IsEmptyFilter);
        }

        [Fact]
        public void FilterSpecEntrySurvivesCloseAndServesTheReopenedPath()
        {
            var spec = new FilterSpec();
            var filter = spec.GetLogFilterT<LogFilter>(file);
            filter.ApplicationMsgFilter = new MessageTextFilter("net", false, false, FilterType.Include);
            // The entry created for the file is stored in the spec and returned by the indexer.
            Assert.Same(filter, spec[file]);

            reader.Close(file);
            var reopened = reader.Open(file.FileName);
            Assert.NotSame(file, reopened);
            // The reopened file is a new object, yet it finds the same entry, so entries follow
            // the file's path.
            Assert.Same(filter, spec[reopened]);
            reader.SetFilter(spec);
            Assert.Equal(new[] { "Net down", "infra state" }, TestLogs.View(reader));

            spec.Clear(reopened);
            Assert.True(spec[reopened].IsEmptyFilter);
        }

        [Fact]
        public void FindSearchesFromTheIndexInclusiveWithoutWrapping()
        {
            TestLogs.View(reader);
            var disk = new MessageTextFilter("disk", false, false, FilterType.Include);

            // The search starts at the given index itself: from 1 it finds "disk check" at 1.
            Assert.Equal(1, reader.Find(1, SearchDirection.Next, disk));
            // From 2 onward nothing matches, and it returns -1 instead of wrapping to index 0.
            Assert.Equal(-1, reader.Find(2, SearchDirection.Next, disk));
            Assert.Equal(1, reader.Find(3, SearchDirection.Prev, disk));
            // Searching back from 0 includes index 0, so "Disk full" is found there.
            Assert.Equal(0, reader.Find(0, SearchDirection.Prev, disk));

            var broken = new MessageTextFilter("ab(c", false, true, FilterType.Include);
            var error = Assert.Throws<RegexException>(() => reader.Find(0, SearchDirection.Next, broken));
            Assert.Equal(ERROR_CODE.SyntaxError, error.ErrorCode);
            // 4 is the pattern's length, where the unclosed group is reported.
            Assert.Equal(4, error.Position);
        }

        [Fact]
        public void RegexValidatorAcceptsEmptyAndRefusesBrokenPatterns()
        {
            RegexValidator.ValidateAnsiPattern(string.Empty, false);
            RegexValidator.ValidateUnicodePattern("^a+$", true);
            // An unclosed character class fails validation, while the empty pattern and "^a+$"
            // pass without throwing.
            Assert.Throws<RegexException>(() => RegexValidator.ValidateUnicodePattern("[a", false));
        }
    }
}
