using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace PartA
{
    /// <summary>Job 2: every [RunInstaller(true)] class of Providers.dll runs under Mono's installutil.</summary>
    public class InstallerTests
    {
        [Fact]
        public void InstallUtilRunsEveryRunInstallerClass()
        {
            string[] installers = Env.Providers.GetTypes()
                .Where(t => t.GetCustomAttributes(typeof(RunInstallerAttribute), false).Cast<RunInstallerAttribute>().Any(a => a.RunInstaller))
                .Select(t => t.FullName).ToArray();
            Assert.Contains("EasyCleanReportsProvider.EasyCleanReportProviderClassInstaller", installers);

            // installutil takes an argument that starts with '/' for an option, so the path is relative
            var start = new ProcessStartInfo("mono", "/usr/lib/mono/4.5/installutil.exe Providers.dll")
            {
                WorkingDirectory = System.IO.Path.GetDirectoryName(new Uri(Env.Providers.CodeBase).LocalPath),   // not the shadow copy
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            using (Process p = Process.Start(start))
            {
                string output = p.StandardOutput.ReadToEnd() + p.StandardError.ReadToEnd();
                p.WaitForExit();
                Assert.True(p.ExitCode == 0, output);
                // Mono's installutil traces each installer's steps
                Assert.True(installers.Length == Regex.Matches(output, "OnCommitted").Count, output);
            }
        }
    }
}
