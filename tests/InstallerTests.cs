using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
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

            string log = System.IO.Path.Combine(Env.TempDir(), "install.log");
            var start = new ProcessStartInfo("mono", "/usr/lib/mono/4.5/installutil.exe /logfile=" + log + " \"" + Env.Providers.Location + "\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            using (Process p = Process.Start(start))
            {
                string output = p.StandardOutput.ReadToEnd() + p.StandardError.ReadToEnd();
                p.WaitForExit();
                Assert.True(p.ExitCode == 0, output);
                foreach (string installer in installers)
                    Assert.Contains(installer, output);
            }
        }
    }
}
