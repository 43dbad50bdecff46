/*
 * Tests BiosWmiAdapter on its back ends against the machine file from Env.Machine: the legacy and
 * BIOS_PUBLIC_WMI_UTILITY types reach the public back end, and wmibap reaches the configuration
 * back end. Reads are checked per setting class and per output type, including the subcode form
 * with its numeric code and text. Writes through the public back end must stop before running a
 * missing or unsigned utility and leave files untouched. Writes through the configuration back end
 * must persist, so a public-back-end adapter reads them back. Dispose clears the ProgramW6432
 * override and deletes the machine directory.
 */
using System;
using System.IO;
using System.Linq;
using com.hp.dfm.bioswmi;
using com.hp.siam;
using Xunit;

namespace Tests
{
    /// <summary>BiosWmiAdapter over both back ends on tests/BiosWmiMachine.xml (a temp copy).</summary>
    public class BiosWmiAdapterTests : IDisposable
    {
        /// <summary>
        /// A field initializer, so each test instance gets its own machine file.
        /// </summary>
        private readonly string machine = Env.Machine("BiosWmiMachine.xml");
        private string dir => Path.GetDirectoryName(machine);

        public void Dispose()
        {
            // Cleared because one theory case points it at the temp directory.
            Environment.SetEnvironmentVariable("ProgramW6432", null);
            Directory.Delete(dir, true);
        }

        [Fact]
        public void PublicBackEndReadsEachSettingClass()
        {
            var a = new BiosWmiAdapter(AdapteeType.legacy);
            Assert.Equal(ItemDispositionCode.PF_SUCCESS, a.GetBiosSettingValue("Owner's Tag", out string s));
            Assert.Equal("A1", s);
            Assert.Equal(ItemDispositionCode.PF_SUCCESS, a.GetBiosSettingValue("Fast Boot", out s));
            Assert.Equal("Enable", s);
            Assert.Equal(ItemDispositionCode.PF_SUCCESS, a.GetBiosSettingValue("POST Delay", out int i));
            // POST Delay reads as an integer.
            Assert.Equal(5, i);
            // Size decides the length: the missing third item stays null.
            Assert.Equal(ItemDispositionCode.PF_SUCCESS, a.GetBiosSettingValue("Boot Order", out string[] list));
            Assert.Equal(new[] { "HDD", "USB", null }, list);
            // The Subcode form also takes an integer as text.
            Assert.Equal(ItemDispositionCode.PF_SUCCESS, a.GetBiosSettingValue("POST Delay", out s, out int sub, out string info));
            Assert.Equal(new object[] { "5", 0, "Operation succeeded." }, new object[] { s, sub, info });

            // An unknown name is not supported whatever the output type.
            Assert.Equal(ItemDispositionCode.PF_NOTSUPPORTED, a.GetBiosSettingValue("No Such", out s));
            Assert.Equal(ItemDispositionCode.PF_NOTSUPPORTED, a.GetBiosSettingValue("No Such", out i));
            // The setup password has no readable value of the requested type, giving subcode -2
            // and its text.
            Assert.Equal(ItemDispositionCode.PF_BAD_PARAM_STR, a.GetBiosSettingValue("Setup Password", out s, out sub, out info));
            Assert.Equal(new object[] { -2, "-2 Caller's output variable does not match the type of the requested setting" }, new object[] { sub, info });
            // An output type that does not match the setting's class is a bad parameter.
            Assert.Equal(ItemDispositionCode.PF_BAD_PARAM_STR, a.GetBiosSettingValue("Owner's Tag", out i));
            Assert.Equal(ItemDispositionCode.PF_BAD_PARAM_STR, a.GetBiosSettingValue("POST Delay", out list));
        }

        /// <summary>No BCU anywhere gives -4; an unsigned one in the 64-bit MIK Client folder gives -5.</summary>
        [Theory]
        [InlineData(false, -4, "-4 Could not find the BiosConfigUtility to set BIOS setting")]
        [InlineData(true, -5, "-5 BiosConfigUtility is not validly signed by HP")]
        public void PublicBackEndWritesStopBeforeAnUnsignedOrMissingBcu(bool unsignedBcu, int code, string text)
        {
            if (unsignedBcu)
            {
                // Mirrors the 64-bit program-files layout inside the temp directory; ProgramW6432
                // is redirected there so the adapter searches it.
                string mik = Path.Combine(dir, "HP", "HP MIK Client");
                Directory.CreateDirectory(mik);
                // Starts with the executable header bytes but carries no signature, so the
                // signature check fails.
                File.WriteAllText(Path.Combine(mik, "BiosConfigUtility.exe"), "MZ not signed");
                Environment.SetEnvironmentVariable("ProgramW6432", dir);
            }
            // Snapshot of the shared temp folder, so the test can show a refused write leaves no
            // file there.
            string temp = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + @"\TEMP";
            string before = Directory.Exists(temp) ? string.Join("|", Directory.GetFiles(temp)) : "";

            var a = new BiosWmiAdapter(AdapteeType.BIOS_PUBLIC_WMI_UTILITY);
            // The public back end accepts the encoded password; the configuration back end refuses
            // the same call (see the next test).
            Assert.True(a.setBAP(Convert.ToBase64String(new byte[] { 1, 2, 3 })));
            Assert.Equal(ItemDispositionCode.PF_INVALID_STATE, a.SetBiosSettingValue("Owner's Tag", "B2"));
            Assert.Equal(ItemDispositionCode.PF_INVALID_STATE, a.SetBiosSettingValue("POST Delay", 7));
            Assert.Equal(ItemDispositionCode.PF_INVALID_STATE, a.SetBiosSettingValue("Boot Order", new[] { "USB", "HDD" }));
            // The subcode forms report why the write stopped: -4 with no utility, -5 for an
            // unsigned one.
            Assert.Equal(ItemDispositionCode.PF_INVALID_STATE, a.SetBiosSettingValue("Owner's Tag", "B2", out int sub, out string info));
            Assert.Equal(new object[] { code, text }, new object[] { sub, info });
            Assert.Equal(ItemDispositionCode.PF_INVALID_STATE, a.SetBiosPassword("Setup Password", Convert.ToBase64String(new byte[] { 4 }), out sub, out info));
            Assert.Equal(new object[] { code, text }, new object[] { sub, info });

            Assert.Equal(before, Directory.Exists(temp) ? string.Join("|", Directory.GetFiles(temp)) : "");
            // The machine file still holds the original A1, so nothing was written.
            Assert.Contains("<property name=\"Value\">A1</property>", File.ReadAllText(machine));
        }

        [Fact]
        public void ConfigurationBackEndReadsAndWritesThroughTheSettingInterface()
        {
            // The configuration back end reads and writes through its setting interface.
            var a = new BiosWmiAdapter(AdapteeType.wmibap);
            Assert.False(a.setBAP("AQID"));
            Assert.Equal(ItemDispositionCode.PF_SUCCESS, a.GetBiosSettingValue("Owner's Tag", out string s));
            Assert.Equal("A1", s);
            Assert.Equal(ItemDispositionCode.PF_SUCCESS, a.GetBiosSettingValue("Fast Boot", out s, out int sub, out string info));
            Assert.Equal("Enable", s);
            Assert.Equal(ItemDispositionCode.PF_SUCCESS, a.GetBiosSettingValue("Boot Order", out string[] list));
            // The list has exactly the stored items, with no trailing null as on the public back
            // end.
            Assert.Equal(new[] { "HDD", "USB" }, list);
            Assert.Equal(ItemDispositionCode.PF_NOTSUPPORTED, a.GetBiosSettingValue("No Such", out s));
            Assert.Equal(ItemDispositionCode.PF_NOTSUPPORTED, a.GetBiosSettingValue("No Such", out list));

            // The five-argument write takes an encoded password and reports success with subcode
            // 0.
            Assert.Equal(ItemDispositionCode.PF_SUCCESS, a.SetBiosSettingValue("Fast Boot", "Disable", "<utf-16/>pw", out sub, out info));
            Assert.Equal(new object[] { 0, "Operation succeeded." }, new object[] { sub, info });
            Assert.Equal(ItemDispositionCode.PF_SUCCESS, a.GetBiosSettingValue("Fast Boot", out s));
            Assert.Equal("Disable", s);
            // A fresh public-back-end adapter sees the write, since both read the same machine
            // file.
            Assert.Equal(ItemDispositionCode.PF_SUCCESS, new BiosWmiAdapter(AdapteeType.legacy).GetBiosSettingValue("Fast Boot", out s));
            Assert.Equal("Disable", s);

            // The stand-in answers 1 for an unknown name: the five-argument table gives PF_FAILED,
            // the other writers any non-zero result PF_NOTSUPPORTED.
            Assert.Equal(ItemDispositionCode.PF_FAILED, a.SetBiosSettingValue("No Such", "1", "<utf-16/>pw", out sub, out info));
            // Result 1 comes back as the subcode with the WMI text for an unsupported setting.
            Assert.Equal(new object[] { 1, "WMI result code - Setting is not supported on system." }, new object[] { sub, info });
            // The four- and two-argument writers map the same non-zero result to PF_NOTSUPPORTED.
            Assert.Equal(ItemDispositionCode.PF_NOTSUPPORTED, a.SetBiosSettingValue("No Such", "1", out sub, out info));
            Assert.Equal(ItemDispositionCode.PF_NOTSUPPORTED, a.SetBiosSettingValue("No Such", "1"));
        }

        /// <summary>A machine without the BIOS namespace: the public back end reports the WMI error, the configuration one no setting.</summary>
        [Fact]
        public void MissingNamespaceGivesInvalidStateOrNotSupported()
        {
            // Replaces the machine with one that has no BIOS namespace.
            Env.Machine(null);
            Assert.Equal(ItemDispositionCode.PF_INVALID_STATE, new BiosWmiAdapter(AdapteeType.legacy).GetBiosSettingValue("Fast Boot", out string s, out int sub, out string info));
            // The public back end reports the WMI failure as subcode -6.
            Assert.Equal(-6, sub);
            Assert.Equal(ItemDispositionCode.PF_NOTSUPPORTED, new BiosWmiAdapter(AdapteeType.wmibap).GetBiosSettingValue("Fast Boot", out s));
        }
    }
}
