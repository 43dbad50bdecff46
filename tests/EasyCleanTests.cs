/*
 * Checks that EasyCleanReportData reads the reporting-entries XML from a fresh ProgramData folder
 * and exposes each entry as an instance through GetInstances and GetInstance. Every test first
 * calls ReportsFile, which points all three ProgramData spellings at a new temp folder, so no test
 * sees another test's file. The fact test sets the thread culture to invariant while it runs and
 * traces how each field is formatted. The theory shows that a missing file and unclosed XML both
 * give no instances instead of an exception.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Management.Instrumentation;
using System.Threading;
using EasyCleanReportsProvider;
using Xunit;

namespace Tests
{
    /// <summary>HPEC lists %PROGRAMDATA%\MellaDor\IXVEVO Easy Clean\EasyCleanReportingEntries.xml.</summary>
    public class EasyCleanTests
    {
        /// <summary>
        /// Only host, start, end and termination vary between entries. Duration 90, user alice and
        /// the invocation method are the same in every entry.
        /// </summary>
        private static string Entry(string host, string start, string end, string termination) =>
            $"<EasyCleanReportEntry><HostName>{host}</HostName><SanitizationStartDateTime>{start}</SanitizationStartDateTime>" +
            $"<SanitizationEndDateTime>{end}</SanitizationEndDateTime><SanitizationDuration>90</SanitizationDuration>" +
            "<SanitizationInvokedBy_UserName>alice</SanitizationInvokedBy_UserName><SanitizationInvocationMethod>START_MENU_OR_TILE_OR_TASKBAR" +
            $"</SanitizationInvocationMethod><SanitizationTerminationMethod>{termination}</SanitizationTerminationMethod></EasyCleanReportEntry>";

        private static void ReportsFile(string content)
        {
            string programData = Env.TempDir();
            Env.SetProgramData(programData);
            string dir = Directory.CreateDirectory(Path.Combine(programData, "MellaDor", "IXVEVO Easy Clean")).FullName;
            // Null content leaves the folder without a file, which is the missing-file case of the
            // theory.
            if (content != null)
                File.WriteAllText(Path.Combine(dir, "EasyCleanReportingEntries.xml"), content);
        }

        [Fact]
        public void EnumAndGetListTheFileEntries()
        {
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            // Invariant culture supplies the AM/PM designator that the expected times use. The old
            // culture is put back in the finally block even when an assertion fails.
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            try
            {
                ReportsFile("<EasyCleanReportEntries><EasyCleanReportEntryList>" +
                    Entry("PC-1", "2024-03-01T13:05:00", "2024-03-01T13:06:30", "SANITIZATION_TIMER_EXPIRED") +
                    Entry("PC-2", "2024-03-02T08:00:00", "2024-03-02T08:00:10", "KEYBOARD_SHORTCUT_COMBINATION") +
                    "</EasyCleanReportEntryList></EasyCleanReportEntries>");

                var all = EasyCleanReportData.GetInstances().Cast<EasyCleanReportData>().ToList();
                Assert.Equal(new[] { "PC-1", "PC-2" }, all.Select(d => d.Host_Name));
                EasyCleanReportData e = all[0];
                // The ID is the start ticks followed directly by the end ticks, both as decimal
                // text with no separator. Dates come out as yyyy-MM-dd and times in 12-hour form
                // with seconds, so 13:05:00 becomes 01:05:00 PM. The duration stays the text 90.
                Assert.Equal(new[] { new DateTime(2024, 3, 1, 13, 5, 0).Ticks + "" + new DateTime(2024, 3, 1, 13, 6, 30).Ticks,
                        "2024-03-01", "01:05:00 PM", "2024-03-01", "01:06:30 PM", "90", "alice", "START_MENU_OR_TILE_OR_TASKBAR", "SANITIZATION_TIMER_EXPIRED" },
                    new[] { e.Easy_Clean_Report_Data_ID, e.Sanitization_Start_Date, e.Sanitization_Start_Time, e.Sanitization_End_Date, e.Sanitization_End_Time,
                        e.Sanitization_Duration_In_Seconds, e.Sanitization_Invoked_By_User_Name, e.Sanitization_Invocation_Method, e.Sanitization_Termination_Method });

                Assert.Equal("PC-2", EasyCleanReportData.GetInstance(all[1].Easy_Clean_Report_Data_ID).Host_Name);
                // An ID that matches no entry throws InstanceNotFoundException rather than
                // returning null.
                Assert.Throws<InstanceNotFoundException>(() => EasyCleanReportData.GetInstance("123"));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Theory]
        [InlineData(null)]
        [InlineData("<EasyCleanReportEntries><EasyCleanReportEntryList><EasyCleanReportEntry>")]
        public void MissingOrMalformedFileGivesNoInstances(string content)
        {
            ReportsFile(content);
            Assert.Empty(EasyCleanReportData.GetInstances().Cast<object>());
        }
    }
}
