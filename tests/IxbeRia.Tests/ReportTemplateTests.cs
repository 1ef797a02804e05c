/*
 * Checks how LoadTestCoreInfo fills report templates and strips user tags from analysis notes. Run
 * builds a fixed run with two agents, so each expected string can be traced back to its fields.
 * The first two tests fill placeholders from the run's own values and then from a timing
 * dictionary. The third builds a seeded database through ReportingDatabase and loads every run
 * through the engine. It then fills the overview XAML template for each run and parses the result
 * as XML.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Xml.Linq;
using ReportingEngine;
using Xunit;

namespace IxbeRia.Tests
{
    public class ReportTemplateTests
    {
        private static LoadTestCoreInfo Run()
        {
            // Duration is given in seconds; 119 is expected to come out as "1 minutes", so only
            // whole minutes are kept.
            LoadTestCoreInfo info = new LoadTestCoreInfo
            {
                LoadTestName = "Checkout",
                description = "Nightly",
                startTime = new DateTime(2024, 3, 5, 14, 7, 9),
                duration = 119,
                outcome = "Completed",
                runSettingsUsed = "Run Settings1",
                controllerName = "CTRL1"
            };
            // AgentCount in the filled template is the size of this list, so these two adds give
            // the expected 2.
            info.agents.Add("AGENT1");
            info.agents.Add("AGENT2");
            return info;
        }

        [Fact]
        public void UpdateMainReportStringWithValuesFillsTheRunsValues()
        {
            // The expected date texts depend on the current culture, so it is pinned before
            // filling the template.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            string template = "{{LoadTestName}}|{{LoadTestExecutionDate}}|{{StartTimeFormatted}}|{{DurationFormatted}}|{{Outcome}}|"
                + "{{RunSettings}}|{{Controller}}|{{AgentCount}}|{{TestDescription}}|{{TotalTests}}";
            // TotalTests is not a field of the run; it can only come from this timing dictionary.
            Dictionary<string, string> timing = new Dictionary<string, string> { { "TotalTests", "420" } };

            Assert.Equal("Checkout|Tuesday, March 05 2024 2:07:09 PM|03/05/2024 14:07:09|1 minutes|Completed|Run Settings1|CTRL1|2|Nightly|420",
                Run().UpdateMainReportStringWithValues(template, timing));
        }

        [Fact]
        public void UpdateMainReportStringWithValuesTakesOtherDelimitersAndNoTimingValues()
        {
            LoadTestCoreInfo info = Run();
            // With "[[" and "]]" as delimiters, {{Outcome}} is not a placeholder and stays as it
            // is. With no timing values, [[TotalTests]] is also left unfilled.
            Assert.Equal("Checkout {{Outcome}} [[TotalTests]]", info.UpdateMainReportStringWithValues("[[LoadTestName]] {{Outcome}} [[TotalTests]]", null, "[[", "]]"));
            // The core values are filled first, so a timing value of the same name is not used.
            Dictionary<string, string> timing = new Dictionary<string, string> { { "Outcome", "Failed" } };
            Assert.Equal("Completed", info.UpdateMainReportStringWithValues("{{Outcome}}", timing));
        }

        [Fact]
        public void RunOverviewTemplateIsFilledForEveryRun()
        {
            TSL_ReportingEngine engine = ReportingDatabase.Create();
            // The core info tables are updated before the runs are read, so listOfRuns has runs to
            // fill.
            engine.UpdateTheCoreInfoTables();
            engine.GetAllCoreLoadTestInfo();
            string template = File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "Templates", "RunOverviewTemplate.xaml"));

            Assert.NotEmpty(engine.listOfRuns);
            // Names and descriptions may hold characters that XAML escapes
            engine.listOfRuns[1].LoadTestName += " & <Soak>";
            engine.listOfRuns[1].description += " & more";
            foreach (LoadTestCoreInfo run in engine.listOfRuns.Values)
            {
                string report = run.UpdateMainReportStringWithValues(template, engine.GetSummaryTimingResultsForReport(run.runId, false), "{{", "}}");
                // Any placeholder left over means a template name had no matching run or timing
                // value.
                Assert.DoesNotContain("{{", report);
                // XDocument.Parse throws if a raw & or < reaches the output, so this checks
                // escaping as well as the root element.
                Assert.Equal("Section", XDocument.Parse(report).Root.Name.LocalName);
            }
        }

        [Theory]
        [InlineData("[DOMAIN\\tester] Slow run", " Slow run")]
        [InlineData("Slow run", "Slow run")]
        public void StripUserNameFromAnalysisNotesDropsTheUserTag(string notes, string expected)
        {
            // Only a leading bracketed tag is removed. The space after it stays, and notes without
            // a tag come back unchanged.
            Assert.Equal(expected, LoadTestCoreInfo.StripUserNameFromAnalysisNotes(notes));
        }
    }
}
