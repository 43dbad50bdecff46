/*
 * Checks the recommendation, remediation and summary providers against a JSON report placed under
 * a fresh ProgramData folder. Report builds that file from short colon-separated specs. Instances
 * come from the recommendations list, and Instance looks one up by its ID. The summary counts
 * severities, successful installs, failures and critical items still needing action, and rates the
 * device's health after remediation. With no report present, all three providers give empty
 * results.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management.Instrumentation;
using Provider.GALRIREX;
using Xunit;

namespace Tests
{
    /// <summary>The image-assistant report providers over a *.json report under %programdata%.</summary>
    public class ImageAssistantTests
    {
        /// <summary>Writes a report whose recommendations are "Id:Severity[:RemediationStatus]".</summary>
        private static void Report(params string[] recommendations)
        {
            string programData = Env.TempDir();
            Env.SetProgramData(programData);
            string folder = Path.Combine(programData, "HP", "MIK", "GALRIREXReport");
            Directory.CreateDirectory(folder);
            // Each spec splits on colons. For example, R3:RECOMMENDED:INSTALL_TIMED_OUT gives ID
            // R3, name SP R3, severity RECOMMENDED and a remediation MR3 with that status. A
            // two-part spec writes no remediation object.
            IEnumerable<string> items = recommendations.Select(r => r.Split(':')).Select(r =>
                "{\"RecommendationId\":\"" + r[0] + "\",\"Name\":\"SP " + r[0] + "\",\"Severity\":\"" + r[1] + "\""
                + (r.Length > 2 ? ",\"Remediation\":{\"RemediationId\":\"M" + r[0] + "\",\"Date\":\"2026-12-01T09:00:00\",\"Status\":\"" + r[2] + "\",\"ReturnCode\":\"0\"}" : "") + "}");
            File.WriteAllText(Path.Combine(folder, "report.json"),
                "{\"GALRIREX\":{\"DeviceHealthCode\":\"DH\",\"LastAnalyzedDate\":\"2026-12-01T08:00:00\",\"Recommendations\":[" + string.Join(",", items) + "]}}");
        }

        [Fact]
        public void RecommendationsComeFromTheFirstReport()
        {
            Report("R1:CRITICAL:INSTALL_COMPLETED", "R2:RECOMMENDED");

            // Instances come back in the order of the file's recommendations.
            Assert.Equal(new[] { "R1", "R2" }, HP_ImageAssistantRecommendation.Instances().Cast<HP_ImageAssistantRecommendation>().Select(r => r.RecommendationId));
            HP_ImageAssistantRecommendation r2 = HP_ImageAssistantRecommendation.Instance("R2");
            Assert.Equal(new[] { "SP R2", "RECOMMENDED" }, new[] { r2.Name, r2.Severity });
            // An unknown ID throws InstanceNotFoundException.
            Assert.Throws<InstanceNotFoundException>(() => HP_ImageAssistantRecommendation.Instance("R9"));
        }

        [Fact]
        public void NoReportGivesNoInstances()
        {
            Env.SetProgramData(Env.TempDir());
            // A ProgramData folder without any report gives empty results from all three
            // providers.
            Assert.Empty(HP_ImageAssistantRecommendation.Instances().Cast<object>());
            Assert.Empty(HP_ImageAssistantRemediation.Instances().Cast<object>());
            Assert.Empty(HP_ImageAssistantSummary.Instances().Cast<object>());
        }

        [Fact]
        public void RemediationsAreThoseOfRecommendationsThatHaveOne()
        {
            Report("R1:CRITICAL:INSTALL_COMPLETED", "R2:RECOMMENDED", "R3:RECOMMENDED:INSTALL_TIMED_OUT");

            // R2 has no remediation, so only MR1 and MR3 appear.
            Assert.Equal(new[] { "MR1", "MR3" }, HP_ImageAssistantRemediation.Instances().Cast<HP_ImageAssistantRemediation>().Select(r => r.RemediationId));
            Assert.Equal("INSTALL_TIMED_OUT", HP_ImageAssistantRemediation.Instance("MR3").Status);
        }

        [Theory]
        [InlineData(1, "R1:CRITICAL:INSTALL_COMPLETED", "R2:RELEASE_TYPE_ROUTINE:INSTALL_COMPLETED")]   // Good
        [InlineData(6, "R1:CRITICAL:INSTALL_COMPLETED", "R2:RECOMMENDED:INSTALL_TIMED_OUT")]            // Fair
        [InlineData(7, "R1:CRITICAL", "R2:RECOMMENDED:INSTALL_COMPLETED")]                              // Poor
        public void SummaryCountsAndRatesPostRemediationHealth(int health, params string[] recommendations)
        {
            Report(recommendations);

            // Exactly one summary is produced for the report.
            HP_ImageAssistantSummary summary = HP_ImageAssistantSummary.Instances().Cast<HP_ImageAssistantSummary>().Single();
            Assert.Equal(health, summary.PostRemediationDeviceHealthStatus);
            Assert.Equal("DH", summary.DeviceHealthCode);
            Assert.Equal(1, summary.CriticalRecommendationsCount);
            // This count is 1 in all three cases, so RELEASE_TYPE_ROUTINE in the first case still
            // counts as recommended.
            Assert.Equal(1, summary.RecommendedRecommendationsCount);
            Assert.Equal(recommendations.Count(r => r.EndsWith("INSTALL_COMPLETED")), summary.TotalInstallationsSuccessCount);
            // A recommendation with no remediation counts as failed, as R1 does in the last case.
            Assert.Equal(recommendations.Count(r => !r.EndsWith("INSTALL_COMPLETED")), summary.FailedToRemediateCount);
            // Action is required only for a critical recommendation with no remediation at all: 1
            // in the last case and 0 in the others, even when the recommended one timed out.
            Assert.Equal(recommendations[0].Contains(":INSTALL") ? 0 : 1, summary.CriticalActionRequiredCount);
        }
    }
}
