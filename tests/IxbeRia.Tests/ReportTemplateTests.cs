using ReportingEngine;
using Xunit;

namespace IxbeRia.Tests
{
    public class ReportTemplateTests
    {
        [Fact]
        public void StripUserNameFromAnalysisNotesDropsTheUserTag()
        {
            Assert.Equal(" Slow run", LoadTestCoreInfo.StripUserNameFromAnalysisNotes("[DOMAIN\\tester] Slow run", "[", "]"));
        }
    }
}
