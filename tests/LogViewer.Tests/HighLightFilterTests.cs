/*
 * Reads a four-record log into an array once per test, then checks which records a highlight rule
 * matches, both directly and after its collection is serialized and read back. The records differ
 * in just one way each from "Disk full": lower severity, other process, or other text. This lets a
 * single match show that every condition of the rule is checked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rendario.Infra.LogReader;
using Rendario.Infra.LogViewer.Classes;
using Xunit;

namespace LogViewer.Tests
{
    public class HighLightFilterTests : IDisposable
    {
        private readonly TestLogs logs = new TestLogs();
        private readonly LogMessage[] messages;

        public HighLightFilterTests()
        {
            var reader = new LogFileReader();
            reader.Open(logs.Write("a.log",
                TestLogs.Line("10:00:00", "Disk full", severity: 4, category: 0x80, pid: 10),
                TestLogs.Line("10:00:01", "Disk check", severity: 1, category: 0x80, pid: 10),
                TestLogs.Line("10:00:02", "Disk gone", severity: 4, category: 0x80, pid: 20),
                TestLogs.Line("10:00:03", "Net down", severity: 4, category: 0x80, pid: 10)));
            // The view is refreshed first so the four records are there to count and read.
            reader.Refresh(-1, -1);
            messages = Enumerable.Range(0, reader.NumOfMessages).Select(i => reader.GetMessage(i)).ToArray();
        }

        public void Dispose() => logs.Dispose();

        /// <summary>
        /// Builds a rule for severity 4 with all categories, process 10, and the text "disk".
        /// Traced on the data: "Disk check" fails on severity 1, "Disk gone" on pid 20, and "Net
        /// down" on its text. Only "Disk full" matches, and its capital D shows the default match
        /// ignores case.
        /// </summary>
        private static HighLightFilter ErrorsOfProcess10AboutDisk()
        {
            var rule = new HighLightFilter { Name = "disk", IsActive = true, Color = "Orange" };
            rule.FiltersSet.SeverityCategoryFilter[4] = LogReaderDataProvider.LoggingAllCategoriesMask;
            rule.FiltersSet.PidTidFilter.ProcessIDs.Add(10);
            rule.MessageFilter.Pattern = "disk";
            return rule;
        }

        private string[] Matched(HighLightFilter rule)
        {
            return messages.Where(rule.Matches).Select(m => m.Message).ToArray();
        }

        [Fact]
        public void ARuleMatchesOnlyWhenSeverityProcessAndTextAllDoAndOnlyWhileActive()
        {
            var rule = ErrorsOfProcess10AboutDisk();
            Assert.Equal(new[] { "Disk full" }, Matched(rule));

            rule.IsActive = false;
            // Switching IsActive off makes the same rule match nothing.
            Assert.Empty(Matched(rule));
        }

        [Fact]
        public void SerializeThenDeserializeGivesBackTheRules()
        {
            var rule = ErrorsOfProcess10AboutDisk();
            rule.MessageFilter.CaseSensitive = true;
            rule.MessageFilter.UseRegex = true;
            rule.MessageFilter.Pattern = "^Disk";
            // A second rule, inactive and with a hex colour string, checks that both the flag and
            // a non-named colour come back as written.
            var inactive = new HighLightFilter { Name = "off", IsActive = false, Color = "#FF123456" };

            var json = HighLightFilterCollection.Serialize(new List<HighLightFilter> { rule, inactive });
            var rules = HighLightFilterCollection.Deserialize(json);

            Assert.Equal(new[] { "disk", "off" }, rules.Select(r => r.Name));
            Assert.Equal(new[] { true, false }, rules.Select(r => r.IsActive));
            Assert.Equal(new[] { "Orange", "#FF123456" }, rules.Select(r => r.Color));
            Assert.Equal("^Disk", rules[0].MessageFilter.Pattern);
            Assert.True(rules[0].MessageFilter.CaseSensitive && rules[0].MessageFilter.UseRegex);
            Assert.Equal(rule.FiltersSet.SeverityCategoryFilter.Masks, rules[0].FiltersSet.SeverityCategoryFilter.Masks);
            Assert.Equal(new uint[] { 10 }, rules[0].FiltersSet.PidTidFilter.ProcessIDs);
            // The restored rule matches the same record, so its filters work and are not only
            // stored values.
            Assert.Equal(new[] { "Disk full" }, Matched(rules[0]));
        }
    }
}
