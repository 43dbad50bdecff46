/*
 * Checks the file logging of three logger classes and the event logger's events, reaching private
 * members through reflection. The first theory reads the static Log property and takes the first
 * listener's private file path. It writes the same message at Information and at Verbose, and
 * expects only the Information line in the file. The second theory builds a listener under a
 * temporary appdata folder, with a tiny size limit set by registry policy, and expects the file to
 * roll over. The third subscribes to the event logger's events and checks which ones fire for each
 * entry type, and that the message reaches a local event log folder.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using ixvevo.OBVIZA.HEP.Logger;
using Microsoft.Win32;
using Xunit;

namespace Tests
{
    /// <summary>The file logs of the CPR, HEP and OBVIZA HEP libraries and the OBVIZA HEP library's EventLogger.</summary>
    public class LogTests
    {
        [Theory]
        [InlineData("ixvevo.Platform.CPR_WMI_Provider.Common.Logs.HpLogger", "com.hp.dfm.provider.cpr.log")]
        [InlineData("com.hp.dfm.blackjack.provider.hep.Common.Logs.HpLogger", "com.hp.dfm.provider.hep.log")]
        [InlineData("ixvevo.OBVIZA.HEP.Logger.HpLogger", "com.hp.dfm.provider.core.log")]
        public void EachLoggerWritesItsOwnFile(string logger, string file)
        {
            // Log is a static property, hence GetValue(null); only the first entry of its
            // Listeners list is examined.
            object log = Env.Type(logger).GetProperty("Log").GetValue(null);
            object listener = ((IList)log.GetType().GetField("Listeners").GetValue(log))[0];
            string path = (string)listener.GetType().GetField("m_sLogFilePath", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(listener);
            Assert.EndsWith(@"\hpqlog\" + file, path);
            Assert.DoesNotContain("%", path);   // %appdata% expanded

            string message = "line " + Guid.NewGuid();
            log.GetType().GetMethod("Information", new[] { typeof(string), typeof(object[]) }).Invoke(log, new object[] { "{0}", new object[] { message } });
            // The Verbose text also contains the message, so Assert.Single below fails if this
            // line is written despite the level.
            log.GetType().GetMethod("Verbose", new[] { typeof(string) }).Invoke(log, new object[] { "below the level " + message });

            string[] lines = File.ReadAllLines(path).Where(l => l.Contains(message)).ToArray();
            Assert.Single(lines);
            // Expected layout: date and time to the millisecond, an eight-digit hex field, the
            // level, a braced field, then the message, all separated by pipes.
            Assert.Matches(@"^\d{4}/\d\d/\d\d \d\d:\d\d:\d\d\.\d{3}\|[0-9A-F]{8}\|Information\|.*\{.*\}\|" + message + "$", lines[0]);
            Assert.Contains("Assembly Version", File.ReadAllText(path));   // the startup banner
        }

        [Theory]
        [InlineData("com.hp.dfm.blackjack.provider.hep.Common.Logs.LogListenerFile")]   // the CPR and HEP libraries'
        [InlineData("ixvevo.OBVIZA.HEP.Logger.LogListenerFile")]
        public void FilePastTheLimitRollsOver(string listenerType)
        {
            const string policy = @"Software\Policies\HP\Providers Log Test";
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(policy))
                key.SetValue("MaxLogSize", 1, RegistryValueKind.DWord);   // KB; checked every 10 lines
            string appdata = Environment.GetEnvironmentVariable("appdata");
            try
            {
                Environment.SetEnvironmentVariable("appdata", Env.TempDir());
                Type type = Env.Type(listenerType);
                // The enum type comes from the listener's public level field, so the same code
                // serves both listener classes.
                object level = Enum.Parse(type.GetField("level").FieldType, "Information");
                // The second argument is the same name as the last segment of the policy key
                // created above.
                object listener = Activator.CreateInstance(type, level, "Providers Log Test", "MinLogLevel", "roll.log");
                for (int i = 0; i < 30; i++)
                    type.GetMethod("WriteLine").Invoke(listener, new object[] { level, DateTime.Now, 1, "C::M{void()}", "message " + i + new string('x', 100) });

                string dir = Path.Combine(Environment.GetEnvironmentVariable("appdata"), "hpqlog");
                Assert.Contains("message 0x", File.ReadAllText(Path.Combine(dir, "roll_0001.log")));
                // The third WriteLine argument, 1, appears in the file as 00000001.
                Assert.Contains("|00000001|Information|C::M{void()}|message 29", File.ReadAllText(Path.Combine(dir, "roll.log")));
            }
            finally
            {
                Environment.SetEnvironmentVariable("appdata", appdata);
                // Passing false means no exception if the key is already gone.
                Registry.LocalMachine.DeleteSubKeyTree(policy, false);
            }
        }

        [Theory]
        [InlineData(EventLogEntryType.Error, "Critical")]
        [InlineData(EventLogEntryType.Warning, "Warning")]
        [InlineData(EventLogEntryType.Information, "Info")]
        [InlineData(EventLogEntryType.SuccessAudit, null)]
        public void EventLoggerWritesAndRaisesItsEvents(EventLogEntryType severity, string raised)
        {
            string folder = Path.Combine(Path.GetTempPath(), "tests-eventlog");
            // Mono reads MONO_EVENTLOG_TYPE to choose its event log backend; with local: it stores
            // entries as files under the folder that the last assertion searches.
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + folder);
            var seen = new List<string>();
            EventLogger logger = EventLogger.Instance;
            // Logged records the message itself and each severity event records its own name, so
            // seen shows both which events fired and in what order.
            EventLogger.logMessage all = m => seen.Add(m), critical = m => seen.Add("Critical"), warning = m => seen.Add("Warning"), info = m => seen.Add("Info");
            logger.Logged += all; logger.LoggedCritical += critical; logger.LoggedWarning += warning; logger.LoggedInfo += info;
            try
            {
                string message = "event " + Guid.NewGuid();
                logger.Log(message, severity, 42);
                // Error raises Critical, Warning raises Warning and Information raises Info.
                // SuccessAudit raises only Logged, so its null is filtered out. Logged must fire
                // before the severity event.
                Assert.Equal(new[] { message, raised }.Where(s => s != null), seen);
                Assert.Contains(Directory.GetFiles(folder, "*.log", SearchOption.AllDirectories), f => File.ReadAllText(f).Contains(message));
            }
            finally
            {
                // EventLogger.Instance is shared, so the handlers are removed to stop later tests
                // from adding to this list.
                logger.Logged -= all; logger.LoggedCritical -= critical; logger.LoggedWarning -= warning; logger.LoggedInfo -= info;
            }
        }
    }
}
