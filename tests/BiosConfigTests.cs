/*
 * Exercises the BIOS configuration providers and their alias library against the machine file
 * returned by Env.Machine. The constructor points the program-data folder and the appdata variable
 * at that file's directory and forces the unmanaged state; Dispose restores the managed flag,
 * clears the encoded password, puts back the saved registry path of the password tool and deletes
 * the directory. Tests build request documents with Doc and BeamPut, pass them to the providers,
 * and check the answer items with Code and Value. Stored then reads the machine XML again to
 * confirm what a write left on disk.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security;
using System.Text;
using System.Xml.Linq;
using com.hp.dfm.bioswmi.Models;
using com.hp.siam;
using com.hp.siam.biosconfig;
using com.hp.siam.models;
using IXVEVO.Logging.Serilog;
using IXVEVO.Manageability.BiosAlias;
using Microsoft.Win32;
using Serilog;
using Tests;
using Xunit;

namespace BiosConfig
{
    /// <summary>The four BIOS configuration providers and the alias library they rest on.</summary>
    public class BiosConfigTests : IDisposable
    {
        /// <summary>
        /// Registry key whose BcuBinaryPath value names the folder of the password tool; tests
        /// rewrite it, so Dispose must put the saved value back.
        /// </summary>
        private const string PathsKey = @"SOFTWARE\HP\MIK\Paths";
        private readonly string _dir;
        private readonly string _machine;
        private readonly bool _wasManaged;
        /// <summary>
        /// Read once per test instance, before any test writes the value; null means it was absent,
        /// which Dispose turns into a delete instead of a write.
        /// </summary>
        private readonly object _toolPath = WinRegistry.Read(RegistryHive.LocalMachine, PathsKey, "BcuBinaryPath");

        public BiosConfigTests()
        {
            // Every file the test produces lives in this file's directory, which Dispose deletes.
            _machine = Env.Machine("BiosConfigMachine.xml");
            _dir = Path.GetDirectoryName(_machine);
            Env.SetProgramData(_dir);
            // appdata also points at the temp directory, so the provider log read in the exec test
            // lands there.
            Environment.SetEnvironmentVariable("appdata", _dir);
            // IsManaged is static shared state; it is saved here and restored in Dispose so one
            // test's managed mode does not carry into the next.
            _wasManaged = State.IsManaged;
            // Starts unmanaged because setting IsManaged through the provider is only accepted
            // while unmanaged (see the first test).
            State.IsManaged = false;
        }

        public void Dispose()
        {
            State.IsManaged = _wasManaged;
            // Reset records the encoded password here; clearing it keeps it from reaching later
            // tests.
            State.wmi.EncodedBap = "";
            if (_toolPath == null)
                WinRegistry.Delete(RegistryHive.LocalMachine, PathsKey, "BcuBinaryPath");
            else
                WinRegistry.Write(RegistryHive.LocalMachine, PathsKey, "BcuBinaryPath", _toolPath);
            // The log is closed and flushed before the delete, since its file may sit inside the
            // directory.
            Log.CloseAndFlush();
            Directory.Delete(_dir, true);
        }

        /// <summary>A stored property of the named setting in the test's machine file.</summary>
        private string Stored(string setting, string property) =>
            XDocument.Load(_machine).Descendants("instance")
                .Single(i => i.Elements("property").Any(p => (string)p.Attribute("name") == "Name" && p.Value == setting))
                .Elements("property").Single(p => (string)p.Attribute("name") == property).Value;

        /// <summary>
        /// Every answer item is expected to carry a code; a missing attribute throws here instead
        /// of reading as zero.
        /// </summary>
        private static int Code(XElement item) => (int)item.Attribute("code");

        /// <summary>
        /// A missing value attribute reads as "", which is how the failed items are compared.
        /// </summary>
        private static string Value(XElement item) => (string)item.Attribute("value") ?? "";

        /// <summary>
        /// The rollback attribute is always written, "false" unless asked; exec refuses a document
        /// with "true".
        /// </summary>
        private static string Doc(string body, bool rollback = false) => "<siam rollback=\"" + (rollback ? "true" : "false") + "\">" + body + "</siam>";

        /// <summary>
        /// The value is repeated on the put and on its beam, and the auth text is fixed; nothing is
        /// escaped, so values must not hold quotes or angle brackets.
        /// </summary>
        private static string BeamPut(string name, string beamName, string value) =>
            "<put name=\"" + name + "\" value=\"" + value + "\"><beam name=\"" + beamName + "\" value=\"" + value + "\" auth=\"c2lnbmVk\"/></put>";

        // Enum HP_BIOSConfig and set IsManaged (allowed while unmanaged, refused afterwards).
        [Fact]
        public void Config_PropertiesAndIsManagedOnlyWhileDirectWritesAllowed()
        {
            var config = new HP_BIOSConfig();
            // The last element is false because the constructor forced the unmanaged state.
            Assert.Equal(("1AEA8D13-F8F7-4F18-A4FE-BFFAFA7AC2BC", "HP_BIOSConfigProvider", "IXVEVO Inc.", true, false),
                (config.ID, config.Description, config.Publisher, config.RebootRequired, config.IsManaged));
            Assert.NotEmpty(config.Version);

            // While unmanaged the setter passes through to the shared State.
            config.IsManaged = true;
            Assert.True(State.IsManaged);
            // Once managed, turning it off is refused and the property still reads true.
            config.IsManaged = false;
            Assert.True(config.IsManaged);
        }

        // Get answers alias values, device aliases of the boot order, GenericFailure for unknown names, OK for VERSION.
        [Fact]
        public void Get_AliasValuesBootOrderUnknownAndVersion()
        {
            // Answer items follow the order of the requests, which the index checks below rely on;
            // the lowercase "version" is still answered.
            int ret = HP_BIOSConfig.get(Doc("<get name=\"Virtualization\"/><get name=\"BootOrder\"/><get name=\"NoSuchSetting\"/><get name=\"version\"/>"), out string xml);

            Assert.Equal(0, ret);
            List<XElement> items = Env.Items(xml);
            // The native value on the machine is given back as its alias value.
            Assert.Equal((0, "Off"), (Code(items[0]), Value(items[0])));
            // The native boot order comes back as device aliases joined by commas.
            Assert.Equal((0, "HardDrive,USB,Network"), (Code(items[1]), Value(items[1])));
            // An unknown name answers GenericFailure with no value attribute.
            Assert.Equal(((int)ItemDispositionCode.GenericFailure, ""), (Code(items[2]), Value(items[2])));
            Assert.Equal(0, Code(items[3]));
            // Private static cache read by reflection; after the boot-order get it maps the alias
            // value Network to its native device string.
            var cache = (Dictionary<string, string>)typeof(HP_BIOSConfig)
                .GetField("AliasValuesToNativeValuesDictionary", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            Assert.Equal("NETWORK IPV4:EMBEDDED:1", cache["Network"]);
        }

        // Beam puts go through the configuration back end; an absent beam setting is not supported; legacy puts stop at the BCU check.
        [Fact]
        public void Put_BeamStoresValue_AbsentBeamNotSupported_LegacyStopsAtBcuCheck()
        {
            // Three puts: a beam naming a setting present on the machine, a beam naming a setting
            // absent from it, and a legacy put with no beam.
            string doc = Doc(BeamPut("Virtualization", "Virtualization Technology", "Enable")
                             + BeamPut("WakeOnLan", "Wake On LAN", "Boot to Network")
                             + "<put name=\"PowerOnHour\" value=\"9\"/>");

            // The document result is 0 even though two items fail; failures show only per item.
            Assert.Equal(0, HP_BIOSConfig.put(doc, out string xml));

            List<XElement> items = Env.Items(xml);
            // The answer item for a beam put carries the native setting name.
            Assert.Equal((0, "Virtualization Technology"), (Code(items[0]), (string)items[0].Attribute("name")));
            Assert.Equal("Enable", Stored("Virtualization Technology", "CurrentValue"));
            // Subcode 1 marks the absent beam setting.
            Assert.Equal(((int)ItemDispositionCode.GenericFailure, 1, "WakeOnLan"), (Code(items[1]), (int)items[1].Attribute("subcode"), (string)items[1].Attribute("name")));
            // The legacy put needs the configuration utility, and none is registered, so it stops
            // with subcode -4.
            Assert.Equal(((int)ItemDispositionCode.PF_INVALID_STATE, -4), (Code(items[2]), (int)items[2].Attribute("subcode")));
            // The stored hour is still 7, so the refused legacy put changed nothing.
            Assert.Equal("7", Stored("BIOS Power-On Hour", "Value"));

            // The password parameter takes its own value, not the one of the parameter before it.
            HP_BIOSConfig.put(Doc("<put name=\"SetupPassword\" value=\"n3w\"><beam name=\"Wake On LAN\" value=\"\" auth=\"c2lnbmVk\"/>"
                                  + "<beam name=\"Setup Password\" value=\"n3w\" auth=\"c2lnbmVk\"/></put>"), out xml);
            Assert.Equal(0, Code(Env.Items(xml)[0]));
            // IsSet turns to 1, showing the Setup Password beam was applied with its own value.
            Assert.Equal("1", Stored("Setup Password", "IsSet"));
        }

        // Exec runs SetComponentManagedMode, runs another method's nested put (answering GenericFailure), refuses rollback.
        [Fact]
        public void Exec_ManagedModeNestedPutAndRollbackRefused()
        {
            new HP_BIOSConfig();   // starts the provider's log
            // The nested document is XML-escaped so it fits inside the value attribute of the put
            // parameter.
            string nested = SecurityElement.Escape(Doc(BeamPut("Virtualization", "Virtualization Technology", "Enable")
                                                       + BeamPut("SetupPassword", "Setup Password", "s3cretPw")));
            string doc = Doc("<exec method=\"SetComponentManagedMode\"><param name=\"managed\" value=\"true\"/></exec>"
                             + "<exec method=\"ApplySettings\"><param name=\"put\" value=\"" + nested + "\"/></exec>");

            Assert.Equal(0, HP_BIOSConfig.exec(doc, out string xml));

            List<XElement> items = Env.Items(xml);
            // SetComponentManagedMode answers 0, and ApplySettings answers GenericFailure although
            // its nested puts are applied, as the next checks show.
            Assert.Equal(new[] { 0, (int)ItemDispositionCode.GenericFailure }, items.Select(Code));
            Assert.True(State.IsManaged);
            Assert.Equal("Enable", Stored("Virtualization Technology", "CurrentValue"));
            Assert.Equal("1", Stored("Setup Password", "IsSet"));
            // Closing the log flushes it so the file can be read; the password from the nested put
            // must not be written to it.
            Log.CloseAndFlush();
            Assert.DoesNotContain("s3cretPw", File.ReadAllText(Path.Combine(_dir, "mikclient", "BiosProviderLog.log")));

            // A rollback document is refused as a whole and gets an empty answer.
            Assert.Equal((int)DocumentDispositionCode.RequestiSUnsupported, HP_BIOSConfig.exec(Doc("<exec method=\"X\"/>", true), out xml));
            Assert.Equal("", xml);
        }

        // Reset 3 encodes the password with the password tool and stops at the BCU check; other options are unsupported.
        [Fact]
        public void Reset_AllUsesPasswordToolThenLegacyWrite_OtherOptionsUnsupported()
        {
            // Registers the test binary's directory as the folder of the password tool.
            PointRegistryAtPasswordTool(AppDomain.CurrentDomain.BaseDirectory);

            // Option 3 encodes the password and then fails at the legacy write, since no utility
            // is found.
            Assert.Equal((int)ItemDispositionCode.PF_INVALID_STATE, HP_BIOSConfig.Reset(3, "s3cret"));
            // The recorded encoding equals the base64 of the password's UTF-16LE bytes.
            Assert.Equal(Convert.ToBase64String(Encoding.Unicode.GetBytes("s3cret")), State.wmi.EncodedBap);
            Assert.Equal((int)DocumentDispositionCode.RequestiSUnsupported, HP_BIOSConfig.Reset(1, "s3cret"));
        }

        // FromNativeProperty gives the "en" label of the alias owning the native name, else empty.
        [Theory]
        [InlineData("Virtualization Technology", "Virtualization Technology (VT-x)")]
        [InlineData("No Such Setting", "")]
        public void FromNativeProperty_GivesEnglishLabel(string native, string label)
        {
            // The return value is ignored; only the label written to the out argument is checked.
            HP_BIOSConfig.FromNativeProperty(native, out string found);
            Assert.Equal(label, found);
        }

        // BiosPasswordHelper: the base64 of the file the tool wrote; false when the tool is missing or the password holds a quote.
        [Theory]
        [InlineData("pw", true)]
        [InlineData("p\"w", true)]
        [InlineData("pw", false)]
        public void CreateBase64String_RunsPasswordTool(string password, bool toolPresent)
        {
            // Without the tool, the registry points at the temp directory, where no tool file
            // exists.
            PointRegistryAtPasswordTool(toolPresent ? AppDomain.CurrentDomain.BaseDirectory : _dir);
            // Sentinel that shows whether a failed call left the ref argument alone.
            string base64 = "unchanged";
            bool ok = BiosPasswordHelper.CreateBase64String(password, ref base64);

            // A password holding a double quote fails even when the tool is present, as the second
            // data row checks.
            bool expected = toolPresent && !password.Contains("\"");
            Assert.Equal(expected, ok);
            Assert.Equal(expected ? Convert.ToBase64String(Encoding.Unicode.GetBytes(password)) : "unchanged", base64);
        }

        // BiosPasswordHelper: a tool that exits with an error, writing nothing, is a failure.
        [Fact]
        public void CreateBase64String_FailsWhenToolFails()
        {
            string tool = Path.Combine(_dir, "HPQPswd.exe");
            // A shell script under the tool's file name that exits with 2 and writes no output
            // file; chmod makes it runnable, so this test needs a Unix-like host.
            File.WriteAllText(tool, "#!/bin/sh\nexit 2\n");
            System.Diagnostics.Process.Start("chmod", "755 " + tool).WaitForExit();
            PointRegistryAtPasswordTool(_dir);
            string base64 = "unchanged";

            Assert.False(BiosPasswordHelper.CreateBase64String("pw", ref base64));
            Assert.Equal("unchanged", base64);
        }

        private static void PointRegistryAtPasswordTool(string dir)
        {
            // Write returns 0 on success.
            Assert.Equal(0, WinRegistry.Write(RegistryHive.LocalMachine, PathsKey, "BcuBinaryPath", dir));
        }

        // One command instance per alias group present; get/put/exec answer MethodNotFound; Execute gives 1.
        [Fact]
        public void CommandInstance_EnumAndMethodNotFound()
        {
            // One instance per alias group present, in alias file order; WakeOnLan is missing
            // because its setting is absent from the machine file.
            List<BIOSCommandInstance> instances = BIOSCommandInstance.Instances().Cast<BIOSCommandInstance>().ToList();
            Assert.Equal(new[] { "BootOrder", "Virtualization", "PowerOnHour", "SetupPassword", "_ResetFactoryDefaults" },
                instances.Select(i => i.SettingsProperty));

            BIOSCommandInstance instance = instances[0];
            int notFound = (int)ItemDispositionCode.MethodNotFound;
            // The document result is 0 while the item itself answers MethodNotFound.
            Assert.Equal(0, instance.get(Doc("<get name=\"Name\"/>"), out string xml));
            Assert.Equal(notFound, Code(Env.Items(xml)[0]));
            instance.put(Doc("<put name=\"Name\" value=\"x\"/>"), out xml);
            Assert.Equal(notFound, Code(Env.Items(xml)[0]));
            instance.exec(Doc("<exec method=\"Run\"/>"), out xml);
            Assert.Equal(notFound, Code(Env.Items(xml)[0]));
            Assert.Equal(1u, instance.Execute(0, ""));

            Assert.Equal("PowerOnHour", BIOSCommandInstance.GetInstance("PowerOnHour").SettingsProperty);
            // An absent group has no instance, so the lookup throws.
            Assert.Throws<System.Management.Instrumentation.InstanceNotFoundException>(() => BIOSCommandInstance.GetInstance("WakeOnLan"));
        }

        // Setting instances for the settings present (absent ones skipped), get's Name item, ToNativeProperty.
        [Fact]
        public void SettingInstance_EnumSkipsAbsent_GetNameAndToNativeProperty()
        {
            // Only name, category and physical-presence flag are compared, in enumeration order.
            var instances = BIOSSettingInstance.Instances().Cast<BIOSSettingInstance>()
                .Select(i => (i.Name, i.Category, i.PhysicalPresenceRequired)).ToList();
            Assert.Equal(new[]
            {
                ("UEFI Boot Order", "Boot Options", false), ("Virtualization Technology", "Advanced", true),
                ("BIOS Power-On Hour", "Power Management", false), ("Setup Password", "Security", false),
                ("Restore Defaults", "Main", true),
            }, instances);

            BIOSSettingInstance bound = BIOSSettingInstance.GetInstance("Setup Password");
            // "name" is matched whatever its case; "Category" is not served by get and answers
            // MethodNotFound (checked below).
            Assert.Equal(0, bound.get(Doc("<get name=\"name\"/><get name=\"Category\"/>"), out string xml));
            List<XElement> items = Env.Items(xml);
            Assert.Equal((0, "Setup Password"), (Code(items[0]), Value(items[0])));
            Assert.Equal("Security", bound.Category);
            Assert.Throws<System.Management.Instrumentation.InstanceNotFoundException>(() => BIOSSettingInstance.GetInstance("Wake On LAN"));
            Assert.Equal((int)ItemDispositionCode.MethodNotFound, Code(items[1]));
            // ToNativeProperty answers 0 for the bound instance.
            Assert.Equal(0, bound.ToNativeProperty(out int result));
        }

        // Property instances report Value/Min/Max/HasValue per type; Set sets the setup password on the machine.
        [Fact]
        public void PropertyInstance_GettersPerTypeAndSetSetupPassword()
        {
            // Keyed by label; ToDictionary would throw if two instances shared a label.
            Dictionary<string, BIOSPropertyInstance> byLabel = BIOSPropertyInstance.Instances().Cast<BIOSPropertyInstance>().ToDictionary(i => i.SettingsLable);
            Assert.Equal(5, byLabel.Count);
            BIOSPropertyInstance numeric = byLabel["BIOS Power-On Hour"], password = byLabel["Setup Password"], enumeration = byLabel["Virtualization Technology"];
            // The numeric setting has range 0 to 23 and no value until Value is assigned.
            Assert.Equal(("", 0u, 23u, false), (numeric.Value, numeric.Min, numeric.Max, numeric.HasValue));
            // The password value is masked, its length limit is 32, and HasValue is true.
            Assert.Equal(("****", 0u, 32u, true), (password.Value, password.Min, password.Max, password.HasValue));
            // An enumeration reports no range and no value.
            Assert.Equal((0u, 0u, false), (enumeration.Min, enumeration.Max, enumeration.HasValue));

            // Setting Value takes the live value of a numeric or ordered-list setting.
            numeric.Value = "";
            byLabel["UEFI Boot Order"].Value = "";
            // The assigned "" is ignored; the setter loaded the live hour from the machine.
            Assert.Equal("7", numeric.Value);
            // The ordered list comes back in native names, joined by commas.
            Assert.Equal("HDD:M.2:1,USB:,NETWORK IPV6:EMBEDDED:1,NETWORK IPV4:EMBEDDED:1", byLabel["UEFI Boot Order"].Value);

            BIOSPropertyInstance bound = BIOSPropertyInstance.GetInstance("Setup Password");
            Assert.Equal(("Setup Password", 32u), (bound.SettingsLable, bound.Max));
            Assert.Throws<System.Management.Instrumentation.InstanceNotFoundException>(() => BIOSPropertyInstance.GetInstance("Wake On LAN"));

            // Set answers 0 with an empty second argument.
            Assert.Equal(0u, password.Set("n3w", ""));
            Assert.Equal("1", Stored("Setup Password", "IsSet"));
        }

        // Alias rules: first present native setting, else the first; names that are no alias unchanged.
        [Theory]
        [InlineData("virtualization", "Virtualization Technology")]
        [InlineData("WakeOnLan", "Wake On LAN")]
        [InlineData("Some Native Setting", "Some Native Setting")]
        public void GetActualSettingName_PrefersPresentSetting(string name, string native)
        {
            // Alias names match whatever their case; with no native setting of WakeOnLan present,
            // the first one listed is returned.
            Assert.Equal(native, AliasUtils.GetActualSettingName(name));
        }

        // Alias values: a native value maps to its owning alias value and back to all its natives; others pass through.
        [Fact]
        public void AliasValues_TranslateBothWaysAndPassUnknownThrough()
        {
            // A native value maps to the alias value that owns it; an unknown one passes through
            // unchanged.
            Assert.Equal("On", AliasUtils.GetAliasSettingValue("Virtualization", "Enabled"));
            Assert.Equal("Weird", AliasUtils.GetAliasSettingValue("Virtualization", "Weird"));
            // An alias value maps back to all its native values, in alias file order.
            Assert.Equal(new[] { "Enable", "Enabled" }, AliasUtils.GetActualSettingValueList("Virtualization", "on"));
            Assert.Equal(new[] { "Maybe" }, AliasUtils.GetActualSettingValueList("Virtualization", "Maybe"));
        }

        // Builder: presentOnly drops alias groups with no setting on the machine.
        [Fact]
        public void Builder_PresentOnlyFilters()
        {
            // false keeps every alias group; the default call keeps only groups with a setting on
            // the machine.
            CollectionOf<AliasSetting> all = new Builder(string.Empty).FromEmbeddedAliasFile(false);
            AliasSetting wol = all.Single(a => a.Name == "WakeOnLan");
            // The "en" label differs in case from the native name "Wake On LAN".
            Assert.Equal(("Wake on LAN", "Boot to Network"), (wol.Labels["en"], wol.Settings[0].Values[0].Values[0]));
            Assert.DoesNotContain(new Builder(string.Empty).FromEmbeddedAliasFile(), a => a.Name == "WakeOnLan");
        }

        // BiosConfiguration: reads one setting by query or from the loaded ones, throwing for an absent name either way.
        [Fact]
        public void BiosConfiguration_ReadSettingQueriedOrLoaded()
        {
            using (var bios = new BiosConfiguration())
            {
                // Before ReadSettings, a single setting is read by query.
                Assert.Equal(7, ((BiosNumericSetting)bios.ReadSetting("BIOS Power-On Hour")).Value);
                Assert.Throws<KeyNotFoundException>(() => bios.ReadSetting("Wake On LAN"));
                // After loading, reads are answered from the loaded settings, which still lack the
                // absent name.
                bios.ReadSettings();
                Assert.Equal(4, ((BiosOrderedListSetting)bios.ReadSetting("UEFI Boot Order")).Value.Length);
                Assert.Equal(BiosSettingType.Password, bios.ReadSetting("Setup Password").Type);
                Assert.Throws<KeyNotFoundException>(() => bios.ReadSetting("Wake On LAN"));
            }
        }

        // LogInit: the file destination gets the events at or above the configured level only.
        [Fact]
        public void LogInit_FileDestinationHonoursLevel()
        {
            string file = Path.Combine(_dir, "logs", "bios.log");
            // Three configuration keys: file path, destination and minimum level.
            LogInit.CreateLogger(new System.Collections.Specialized.NameValueCollection
            {
                { "logging:filePath", file }, { "logging:destination", "Files" }, { "logging:level", "Warning" }
            });
            Log.Information("below-level");
            Log.Warning("at-level");
            Log.CloseAndFlush();

            // The file destination received only the warning.
            string text = File.ReadAllText(file);
            Assert.Contains("at-level", text);
            Assert.DoesNotContain("below-level", text);
        }
    }
}
