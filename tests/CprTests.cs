using System;
using System.Linq;
using System.Text;
using ixvevo.Platform.CPR_WMI_Provider.Common;
using ixvevo.Platform.CPR_WMI_Provider.Common.Bios;
using Microsoft.Win32;
using Xunit;

namespace PartA
{
    /// <summary>Jobs 3-5: 002's CPR command layouts, AppSettings in Mono's registry, protected information.</summary>
    public class CprTests : IDisposable
    {
        private const string Key = @"Software\HP\HP Cloud Platform Recovery";

        public CprTests() => Dispose();

        public void Dispose()
        {
            Registry.LocalMachine.DeleteSubKeyTree(Key, false);
            Registry.CurrentUser.DeleteSubKeyTree(Key, false);
        }

        [Fact]
        public void CommandsTurnIntoBytesAndBack()
        {
            var configure = ConfigureCprCommand.FromBytes(new ConfigureCprCommand { OsRecoveryCounter = 7,
                BiosConfig = BiosConfigurationFlags.EnableWifi, RecoveryEnvironmentConfig = RecoveryEnvironmentConfigurationFlags.IncludeDrDvd }.GetBytes());
            Assert.Equal(new object[] { 7u, BiosConfigurationFlags.EnableWifi, RecoveryEnvironmentConfigurationFlags.IncludeDrDvd },
                new object[] { configure.OsRecoveryCounter, configure.BiosConfig, configure.RecoveryEnvironmentConfig });

            byte[] deprovision = new DeprovisionCprCommand { OsRecoveryCounter = 0x01020304, DeprovisionConfig = CprProvisioningFlags.CustomOsImage }.GetBytes();
            Assert.Equal(new byte[] { 4, 3, 2, 1, 2 }, deprovision);
            Assert.Equal(CprProvisioningFlags.CustomOsImage, DeprovisionCprCommand.FromBytes(deprovision).DeprovisionConfig);

            byte[] schedule = new ScheduleCprCommand { OsRecoveryCounter = 1, ScheduledDays = CprScheduledDays.Monday | CprScheduledDays.EveryWeek,
                ScheduledHour = 23, ScheduledMinute = 59, ScheduledWindowSize = 4 }.GetBytes();
            Assert.Equal(new byte[] { 1, 0, 0, 0, 130, 23, 59, 4 }, schedule);
            Assert.Equal(59, ScheduleCprCommand.FromBytes(schedule).ScheduledMinute);

            // counter, version, 256-byte modulus, user length + user, password length + password, the rest is the URI
            var image = new ProvisionCprOsImageCommand { OsRecoveryCounter = 9, InfoVersion = 2, Username = "usr", Password = "pw", Uri = "http://h/x" };
            image.Modulus[255] = 0xAA;
            byte[] imageBytes = image.GetBytes();
            Assert.Equal(6 + 256 + 1 + 3 + 1 + 2 + 10, imageBytes.Length);
            Assert.Equal(new byte[] { 0xAA, 3, (byte)'u' }, imageBytes.Skip(261).Take(3));
            Assert.Equal(2, imageBytes[266]);
            var image2 = ProvisionCprOsImageCommand.FromBytes(imageBytes);
            Assert.Equal(new object[] { 9u, (ushort)2, "usr", "pw", "http://h/x", (byte)0xAA },
                new object[] { image2.OsRecoveryCounter, image2.InfoVersion, image2.Username, image2.Password, image2.Uri, image2.Modulus[255] });

            // counter, version, index, user length + user, password length + password, 2-byte URI length + URI
            byte[] failover = new ProvisionCprOsFailoverImageCommand { OsRecoveryCounter = 1, InfoVersion = 3, IndexFailover = 2,
                Username = "u", Password = "", Uri = "ftp://f" }.GetBytes();
            Assert.Equal(new byte[] { 1, 0, 0, 0, 3, 0, 2, 1, (byte)'u', 0, 7, 0, (byte)'f' }, failover.Take(13));
            Assert.Equal(19, failover.Length);
            var failover2 = ProvisionCprOsFailoverImageCommand.FromBytes(failover);
            Assert.Equal(new object[] { (byte)2, "u", "", 7u, "ftp://f" },
                new object[] { failover2.IndexFailover, failover2.Username, failover2.Password, failover2.UriByteSize, failover2.Uri });
        }

        [Fact]
        public void TruncatedImageCommandGivesPartlyFilledCommand()
        {
            var command = ProvisionCprOsImageCommand.FromBytes(new byte[] { 5, 0, 0, 0, 1, 0, 9 });
            Assert.Equal(5u, command.OsRecoveryCounter);
            Assert.Null(command.Uri);
        }

        [Fact]
        public void SettingsAreWrittenToTheRegistryAndReadBack()
        {
            Assert.Null(AppSettings.CustomKeyPath);      // no key yet: the read fails and the default comes back
            Assert.Null(AppSettings.CustomInformation);

            AppSettings.CustomKeyPath = @"C:\keys";
            AppSettings.CustomInformation = new byte[] { 1, 2 };
            AppSettings.AgentInformation = new byte[] { 3 };
            AppSettings.SetCustomInformationForIndex(new byte[] { 4 }, 2);

            Assert.Equal(@"C:\keys", AppSettings.CustomKeyPath);
            Assert.Equal(@"C:\keys", Registry.CurrentUser.OpenSubKey(Key).GetValue("CustomKeyPath"));
            Assert.Null(Registry.LocalMachine.OpenSubKey(Key).GetValue("CustomKeyPath"));
            Assert.Equal(new byte[] { 1, 2 }, AppSettings.CustomInformation);
            Assert.Equal(new byte[] { 3 }, AppSettings.AgentInformation);
            Assert.Equal(new byte[] { 4 }, AppSettings.GetCustomInformationForIndex(2));
            Assert.Equal(new byte[] { 4 }, Registry.LocalMachine.OpenSubKey(Key).GetValue("CustomInformation2"));
            Assert.Null(AppSettings.GetCustomInformationForIndex(3));

            AppSettings.CustomKeyPath = null;
            AppSettings.CustomInformation = null;
            AppSettings.SetCustomInformationForIndex(null, 2);
            Assert.Null(Registry.CurrentUser.OpenSubKey(Key).GetValue("CustomKeyPath"));
            Assert.Equal(new[] { "AgentInformation" }, Registry.LocalMachine.OpenSubKey(Key).GetValueNames());
        }

        [Fact]
        public void ValueOfAnotherTypeReadsAsDefault()
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(Key))
                key.SetValue("CustomKeyPath", 5, RegistryValueKind.DWord);
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(Key))
                key.SetValue("CustomInformation", "text");
            Assert.Null(AppSettings.CustomKeyPath);
            Assert.Null(AppSettings.CustomInformation);
        }

        private const string Custom = "ixvevo.Platform.CPR_WMI_Provider.Common.CustomInformationPersistence";
        private const string Agent = "ixvevo.Platform.CPR_WMI_Provider.Common.AgentInformationPersistence";

        [Fact]
        public void ProtectedInformationRoundTrips()
        {
            Env.Call(null, Custom, "Set", "custom secret");
            Env.Call(null, Agent, "Set", "agent secret");
            Assert.Equal("custom secret", Env.Call(null, Custom, "Get"));
            Assert.Equal("agent secret", Env.Call(null, Agent, "Get"));
            Assert.DoesNotContain("custom secret", Encoding.UTF8.GetString(AppSettings.CustomInformation));

            Env.Call(null, Agent, "Set", " ");
            Assert.Null(AppSettings.AgentInformation);
            Assert.Equal("", Env.Call(null, Agent, "Get"));
            Assert.Equal("custom secret", Env.Call(null, Custom, "Get"));
        }

        [Fact]
        public void PerIndexInformationKeepsOneValuePerIndex()
        {
            Env.Call(null, Custom, "Set", "main");
            Env.Call(null, Custom, "Set", "first", (byte)1);
            Env.Call(null, Custom, "Set", "second", (byte)2);
            Assert.Equal(new object[] { "main", "first", "second" },
                new[] { Env.Call(null, Custom, "Get"), Env.Call(null, Custom, "Get", (byte)1), Env.Call(null, Custom, "Get", (byte)2) });

            Env.Call(null, Custom, "Set", "", (byte)1);     // clears index 1 only
            Assert.Equal(new object[] { "main", "", "second" },
                new[] { Env.Call(null, Custom, "Get"), Env.Call(null, Custom, "Get", (byte)1), Env.Call(null, Custom, "Get", (byte)2) });
        }
    }
}
