/*
 * Tests three parts of the CPR library: byte layouts of its commands, registry storage in
 * AppSettings, and protected information storage. Commands are written with GetBytes and read back
 * with FromBytes, and their exact bytes are compared. AppSettings keeps CustomKeyPath under
 * CurrentUser and the information values under LocalMachine. The persistence types are non-public
 * and called by full name through Env.Call. The constructor calls Dispose, so each test starts and
 * ends with the key removed from both hives.
 */
using System;
using System.Linq;
using System.Text;
using ixvevo.Platform.CPR_WMI_Provider.Common;
using ixvevo.Platform.CPR_WMI_Provider.Common.Bios;
using Microsoft.Win32;
using Xunit;

namespace Tests
{
    /// <summary>The CPR library's command layouts, AppSettings in Mono's registry, protected information.</summary>
    public class CprTests : IDisposable
    {
        /// <summary>
        /// Same subkey path in both hives; the tests check which values land in which hive.
        /// </summary>
        private const string Key = @"Software\HP\HP Cloud Platform Recovery";
        private const string Custom = "ixvevo.Platform.CPR_WMI_Provider.Common.CustomInformationPersistence";
        private const string Agent = "ixvevo.Platform.CPR_WMI_Provider.Common.AgentInformationPersistence";

        public CprTests() => Dispose();

        public void Dispose()
        {
            // false: no exception when the key is already gone.
            Registry.LocalMachine.DeleteSubKeyTree(Key, false);
            Registry.CurrentUser.DeleteSubKeyTree(Key, false);
        }

        [Fact]
        public void CommandsTurnIntoBytesAndBack()
        {
            // Round trip through bytes keeps counter and both flag fields.
            var configure = ConfigureCprCommand.FromBytes(new ConfigureCprCommand { OsRecoveryCounter = 7,
                BiosConfig = BiosConfigurationFlags.EnableWifi, RecoveryEnvironmentConfig = RecoveryEnvironmentConfigurationFlags.IncludeDrDvd }.GetBytes());
            Assert.Equal(new object[] { 7u, BiosConfigurationFlags.EnableWifi, RecoveryEnvironmentConfigurationFlags.IncludeDrDvd },
                new object[] { configure.OsRecoveryCounter, configure.BiosConfig, configure.RecoveryEnvironmentConfig });

            byte[] deprovision = new DeprovisionCprCommand { OsRecoveryCounter = 0x01020304, DeprovisionConfig = CprProvisioningFlags.CustomOsImage }.GetBytes();
            // Counter as four little-endian bytes, then one flag byte: 0x01020304 becomes 4, 3, 2,
            // 1, followed by 2 for CustomOsImage.
            Assert.Equal(new byte[] { 4, 3, 2, 1, 2 }, deprovision);
            Assert.Equal(CprProvisioningFlags.CustomOsImage, DeprovisionCprCommand.FromBytes(deprovision).DeprovisionConfig);

            byte[] schedule = new ScheduleCprCommand { OsRecoveryCounter = 1, ScheduledDays = CprScheduledDays.Monday | CprScheduledDays.EveryWeek,
                ScheduledHour = 23, ScheduledMinute = 59, ScheduledWindowSize = 4 }.GetBytes();
            // Counter 1 as 1, 0, 0, 0; the two day flags together give 130; then hour, minute and
            // window size as single bytes.
            Assert.Equal(new byte[] { 1, 0, 0, 0, 130, 23, 59, 4 }, schedule);
            Assert.Equal(59, ScheduleCprCommand.FromBytes(schedule).ScheduledMinute);

            // counter, version, 256-byte modulus, user length + user, password length + password, the rest is the URI
            var image = new ProvisionCprOsImageCommand { OsRecoveryCounter = 9, InfoVersion = 2, Username = "usr", Password = "pw", Uri = "http://h/x" };
            // Marks the modulus's last byte, found at offset 4 + 2 + 255 = 261, with the user
            // length 3 and "usr" after it, then password length 2.
            image.Modulus[255] = 0xAA;
            byte[] bytes = image.GetBytes();
            Assert.Equal(new byte[] { 0xAA, 3, (byte)'u', (byte)'s', (byte)'r', 2 }, bytes.Skip(261).Take(6));
            image = ProvisionCprOsImageCommand.FromBytes(bytes);
            // Total 279 = 4 counter + 2 version + 256 modulus + 1 + 3 user + 1 + 2 password + 10
            // URI bytes.
            Assert.Equal(new object[] { 279, 9u, (ushort)2, "usr", "pw", "http://h/x", (byte)0xAA },
                new object[] { bytes.Length, image.OsRecoveryCounter, image.InfoVersion, image.Username, image.Password, image.Uri, image.Modulus[255] });
            Assert.Null(ProvisionCprOsImageCommand.FromBytes(bytes.Take(100).ToArray()).Uri);   // too short: logged, partly filled

            // counter, version, index, user length + user, password length + password, 2-byte URI length + URI
            bytes = new ProvisionCprOsFailoverImageCommand { OsRecoveryCounter = 1, InfoVersion = 3, IndexFailover = 2, Username = "u", Password = "", Uri = "ftp://f" }.GetBytes();
            // Counter 1 (four bytes), version 3 (two bytes), index 2, user length 1 and "u",
            // password length 0, URI length 7 as two little-endian bytes, then the seven URI
            // bytes.
            Assert.Equal(new byte[] { 1, 0, 0, 0, 3, 0, 2, 1, (byte)'u', 0, 7, 0, (byte)'f', (byte)'t', (byte)'p', (byte)':', (byte)'/', (byte)'/', (byte)'f' }, bytes);
            var failover = ProvisionCprOsFailoverImageCommand.FromBytes(bytes);
            // The URI length field reads back as 7.
            Assert.Equal(new object[] { (byte)2, "u", "", 7u, "ftp://f" },
                new object[] { failover.IndexFailover, failover.Username, failover.Password, failover.UriByteSize, failover.Uri });
        }

        [Fact]
        public void SettingsAreWrittenToTheRegistryAndReadBack()
        {
            Assert.Null(AppSettings.CustomKeyPath);      // no key: the read fails and the default comes back
            AppSettings.CustomKeyPath = @"C:\keys";
            AppSettings.CustomInformation = new byte[] { 1, 2 };
            AppSettings.AgentInformation = new byte[] { 3 };
            // Indexed information is stored under the base name with the index appended.
            AppSettings.SetCustomInformationForIndex(new byte[] { 4 }, 2);

            Assert.Equal(@"C:\keys", AppSettings.CustomKeyPath);
            // CustomKeyPath is stored under CurrentUser.
            Assert.Equal(@"C:\keys", Registry.CurrentUser.OpenSubKey(Key).GetValue("CustomKeyPath"));
            Assert.Equal(new byte[] { 1, 2 }, AppSettings.CustomInformation);
            Assert.Equal(new byte[] { 3 }, AppSettings.AgentInformation);
            Assert.Equal(new byte[] { 4 }, AppSettings.GetCustomInformationForIndex(2));
            // An index never set reads as null.
            Assert.Null(AppSettings.GetCustomInformationForIndex(3));
            // Only information values live under LocalMachine, with index 2 stored as
            // CustomInformation2.
            Assert.Equal(new[] { "AgentInformation", "CustomInformation", "CustomInformation2" }, Registry.LocalMachine.OpenSubKey(Key).GetValueNames().OrderBy(n => n));

            // Assigning null deletes the value rather than storing an empty one.
            AppSettings.CustomKeyPath = null;
            AppSettings.CustomInformation = null;
            AppSettings.SetCustomInformationForIndex(null, 2);
            Assert.Empty(Registry.CurrentUser.OpenSubKey(Key).GetValueNames());
            Assert.Equal(new[] { "AgentInformation" }, Registry.LocalMachine.OpenSubKey(Key).GetValueNames());

            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(Key))
                key.SetValue("CustomKeyPath", 5, RegistryValueKind.DWord);   // a value of another type reads as the default
            Assert.Null(AppSettings.CustomKeyPath);
        }

        [Fact]
        public void ProtectedInformationRoundTrips()
        {
            // Set stores the text in encoded form; Get decodes it.
            Env.Call(null, Custom, "Set", "custom secret");
            Env.Call(null, Agent, "Set", "agent secret");
            Assert.Equal(new object[] { "custom secret", "agent secret" }, new[] { Env.Call(null, Custom, "Get"), Env.Call(null, Agent, "Get") });
            // The stored bytes do not hold the plain text as UTF-8.
            Assert.DoesNotContain("custom secret", Encoding.UTF8.GetString(AppSettings.CustomInformation));

            // A whitespace-only value removes the stored agent value, and Get then gives "".
            Env.Call(null, Agent, "Set", " ");
            Assert.Null(AppSettings.AgentInformation);
            Assert.Equal(new object[] { "custom secret", "" }, new[] { Env.Call(null, Custom, "Get"), Env.Call(null, Agent, "Get") });

            // Indexed values are kept apart from the unindexed one and from each other.
            Env.Call(null, Custom, "Set", "first", (byte)1);
            Env.Call(null, Custom, "Set", "second", (byte)2);
            Assert.Equal(new object[] { "custom secret", "first", "second" },
                new[] { Env.Call(null, Custom, "Get"), Env.Call(null, Custom, "Get", (byte)1), Env.Call(null, Custom, "Get", (byte)2) });
            Env.Call(null, Custom, "Set", "", (byte)1);     // clears index 1 only
            Assert.Equal(new object[] { "custom secret", "", "second" },
                new[] { Env.Call(null, Custom, "Get"), Env.Call(null, Custom, "Get", (byte)1), Env.Call(null, Custom, "Get", (byte)2) });
        }
    }
}
