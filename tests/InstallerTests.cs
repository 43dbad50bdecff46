/*
 * Checks that Mono's installutil, run in this process on the providers assembly, handles every
 * class marked [RunInstaller(true)], and that the TPM installer logs entering and leaving its
 * commit step. The test class is itself the Serilog sink. While installutil runs, console output
 * goes to a StringWriter and Log.Logger goes to a verbose logger that writes into the log list.
 * The finally block then restores the console, the logger and the working directory, even if
 * installutil throws.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Serilog;
using Serilog.Core;
using Serilog.Events;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Every [RunInstaller(true)] class of Providers.dll runs under Mono's installutil;
    /// TPMInstaller logs its commit step there.
    /// </summary>
    public class InstallerTests : ILogEventSink
    {
        /// <summary>
        /// Rendered messages that Emit collects while the test's logger is installed; they are read
        /// only after the finally block.
        /// </summary>
        private readonly List<string> log = new List<string>();

        void ILogEventSink.Emit(LogEvent e) => log.Add(e.RenderMessage());

        [Fact]
        public void InstallUtilRunsEveryRunInstallerClass()
        {
            // Only attributes declared on the type itself count (inherit false), and
            // [RunInstaller(false)] classes are left out, so this count can be compared with
            // installutil's traces below.
            string[] installers = Env.Providers.GetTypes()
                .Where(t => t.GetCustomAttributes(typeof(RunInstallerAttribute), false).Cast<RunInstallerAttribute>().Any(a => a.RunInstaller))
                .Select(t => t.FullName).ToArray();
            Assert.Contains("EasyCleanReportsProvider.EasyCleanReportProviderClassInstaller", installers);

            var output = new StringWriter();
            TextWriter stdout = Console.Out;
            ILogger logger = Log.Logger;
            string cwd = Environment.CurrentDirectory;
            int rc;
            try
            {
                Console.SetOut(output);
                Log.Logger = new LoggerConfiguration().MinimumLevel.Verbose().WriteTo.Sink(this).CreateLogger();
                // installutil takes an argument that starts with '/' for an option, so the path is relative
                Environment.CurrentDirectory = Path.GetDirectoryName(new Uri(Env.Providers.CodeBase).LocalPath);   // not the shadow copy
                // ExecuteAssembly runs installutil's entry point in this process, so its Console
                // output and its Log.Logger calls reach the redirected writer and this sink; rc is
                // its exit code.
                rc = AppDomain.CurrentDomain.ExecuteAssembly("/usr/lib/mono/4.5/installutil.exe", new[] { "Providers.dll" });
            }
            finally
            {
                Console.SetOut(stdout);
                Log.Logger = logger;
                Environment.CurrentDirectory = cwd;
            }
            Assert.True(rc == 0, output.ToString());
            // Mono's installutil traces each installer's steps
            Assert.True(installers.Length == Regex.Matches(output.ToString(), "OnCommitted").Count, output.ToString());
            Assert.Contains(log, l => l.StartsWith("Enter") && l.Contains("TPMInstaller.OnCommitting"));
            Assert.Contains(log, l => l.StartsWith("Leave") && l.Contains("TPMInstaller.OnCommitting"));
        }
    }
}
