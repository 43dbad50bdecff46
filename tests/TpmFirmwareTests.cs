/*
 * Tests the TPM firmware provider's properties and its get, put and exec document entry points
 * against a machine description written by Machine. The constructor writes a machine reporting
 * chip version 7.62.3126.0, clears ProgramW6432 and routes Log.Logger into the log list. Dispose
 * restores the logger and the managed flag, clears ProgramW6432 again and deletes the temp folder.
 * Because xUnit creates a new instance per test, each test starts from the same state. Requests
 * are siam XML strings; Call checks the return code and parses the response items, and several
 * tests check ordering through the captured log.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using com.hp.siam;
using com.hp.siam.tpm;
using Serilog;
using Serilog.Core;
using Serilog.Events;
using Xunit;

namespace Tests
{
    /// <summary>
    /// HP_TPMFirmware on a temp machine file with one Win32_Tpm. Every UpdateTPMFirmware
    /// request here says reboot=false, so RebootSystem (shutdown) can never be reached.
    /// </summary>
    public class TpmFirmwareTests : IDisposable, ILogEventSink
    {
        /// <summary>
        /// Temp folder that serves as the program files root in the unsigned-tool case; Dispose
        /// deletes it recursively.
        /// </summary>
        private readonly string dir = Env.TempDir();
        /// <summary>
        /// Captured before any test changes State.IsManaged, so Dispose can put it back.
        /// </summary>
        private readonly bool wasManaged = State.IsManaged;
        private readonly ILogger oldLogger = Log.Logger;
        private readonly List<string> log = new List<string>();

        public TpmFirmwareTests()
        {
            Machine("7.62.3126.0");
            // With ProgramW6432 unset the flash tool is not found (the -104 case); only the
            // unsigned-tool case points it at dir.
            Environment.SetEnvironmentVariable("ProgramW6432", null);
            Log.Logger = new LoggerConfiguration().MinimumLevel.Verbose().WriteTo.Sink(this).CreateLogger();
        }

        void ILogEventSink.Emit(LogEvent e) => log.Add(e.RenderMessage());

        public void Dispose()
        {
            Log.Logger = oldLogger;
            State.IsManaged = wasManaged;
            Environment.SetEnvironmentVariable("ProgramW6432", null);
            Directory.Delete(dir, true);
        }

        /// <summary>A machine whose Win32_Tpm reports the version (null: no instance; "-": no TPM namespace at all).</summary>
        private void Machine(string version)
        {
            // The namespace always declares Win32_Tpm; an instance with ManufacturerVersion is
            // added only for a non-null version.
            var ns = new XElement("namespace", new XAttribute("name", @"root\CIMV2\Security\MicrosoftTpm"),
                new XElement("class", new XAttribute("name", "Win32_Tpm")));
            if (version != null)
                ns.Add(new XElement("instance", new XAttribute("class", "Win32_Tpm"),
                    new XElement("property", new XAttribute("name", "ManufacturerVersion"), version)));
            // XElement ignores null content, so version "-" saves an empty machine element with no
            // TPM namespace.
            new XElement("machine", version == "-" ? null : ns).Save(Env.Machine(null));
        }

        private static List<XElement> Call(Func<string, Tuple<int, string>> task, string doc, int rc = 0)
        {
            Tuple<int, string> r = task(doc);
            Assert.Equal(rc, r.Item1);
            // An empty response, as for a refused rollback, is returned as null rather than an
            // empty list.
            return r.Item2 == "" ? null : Env.Items(r.Item2);
        }

        private static Tuple<int, string> Get(string d) { int rc = HP_TPMFirmware.GetDocument(d, out string x); return Tuple.Create(rc, x); }
        private static Tuple<int, string> Put(string d) { int rc = HP_TPMFirmware.PutDocument(d, out string x); return Tuple.Create(rc, x); }
        private static Tuple<int, string> Exec(string d) { int rc = HP_TPMFirmware.ExecuteDocument(d, out string x); return Tuple.Create(rc, x); }

        /// <summary>
        /// A missing attribute casts to null instead of throwing.
        /// </summary>
        private static IEnumerable<string> Values(List<XElement> items, string attribute) => items.Select(e => (string)e.Attribute(attribute));

        [Fact]
        public void EnumShowsProviderPropertiesAndChipVersionAndRegisters()
        {
            var p = new HP_TPMFirmware();
            string version = typeof(HP_TPMFirmware).Assembly.GetName().Version.ToString();
            // With the default chip 7.62.3126.0 the provider must report TPM20_762, and Version
            // must equal the assembly version.
            Assert.Equal(new[] { "9391f32e-0945-4ac7-ac29-e2ca053d4d1d", "HP_TPMFirmware Provider", "HP Inc.", version, "TPM20_762" },
                new[] { p.ID, p.Description, p.Publisher, p.Version, p.CurrentTPMVersion });
            Assert.True(State.IsRegistered);
            // Registration happens once; building a second instance must not log another
            // Registering provider line.
            int registrations = log.Count(l => l.StartsWith("Registering provider"));
            new HP_TPMFirmware();
            Assert.Equal(registrations, log.Count(l => l.StartsWith("Registering provider")));
        }

        /// <summary>An unlisted version, one without a dot, no Win32_Tpm instance, no TPM namespace.</summary>
        [Theory]
        [InlineData("9.99.1.0")]
        [InlineData("7")]
        [InlineData(null)]
        [InlineData("-")]
        public void CurrentTPMVersionIsUnknownWithoutAListedChipVersion(string chip)
        {
            Machine(chip);
            Assert.Equal("UNKNOWN", new HP_TPMFirmware().CurrentTPMVersion);
        }

        [Fact]
        public void GetDocumentAnswersKnownNamesAndRefusesRollback()
        {
            List<XElement> r = Call(Get, "<siam><get name='currenttpmversion'/><get name='ID'/><get name='Description'/><get name='Publisher'/><get name='Version'/><get name='Nope'/></siam>");
            // The lower-case currenttpmversion still gets code 0, so names match regardless of
            // case; only the unknown Nope gets 1.
            Assert.Equal(new[] { "0", "0", "0", "0", "0", "1" }, Values(r, "code"));
            // Only the first four values are compared, in request order: CurrentTPMVersion, ID,
            // Description, Publisher.
            Assert.Equal(new[] { "TPM20_762", "9391f32e-0945-4ac7-ac29-e2ca053d4d1d", "HP_TPMFirmware Provider", "HP Inc." }, Values(r, "value").Take(4));
            // A rollback request returns code 1 and an empty response, which Call turns into null.
            Assert.Null(Call(Get, "<siam rollback='true'><get name='ID'/></siam>", 1));
        }

        [Fact]
        public void PutDocumentFailsEveryItem()
        {
            List<XElement> r = Call(Put, "<siam><put name='CurrentTPMVersion' value='TPM12'/><put name='X' value='1'/></siam>");
            // Even a known property name is refused: every put item gets code 1.
            Assert.Equal(new[] { "1", "1" }, Values(r, "code"));
        }

        /// <summary>Parameters first, then the chip version, then the flash tool (none found, or one not signed by HP).</summary>
        [Theory]
        [InlineData("TPM2.0", null, "7.62.3126.0", false, 1, "Missing required parameters for UpdateTPMFirmware method")]
        [InlineData("TPM3.0", "false", "7.62.3126.0", false, 1, "Missing required parameters for UpdateTPMFirmware method")]
        [InlineData("TPM1.2", "maybe", "7.62.3126.0", false, 1, "Missing required parameters for UpdateTPMFirmware method")]
        [InlineData("TPM1.2", "false", "9.99.1.0", false, 2, "No update is available for current TPM version")]
        [InlineData("TPM2.0", "false", "6.41.197.0", false, -104, "Could not find TPMConfig.exe utility.  Re-install MIK Client.")]
        [InlineData("TPM1.2", "False", "7.62.3126.0", true, -105, "TPMConfig.exe utility is not signed by HP.  Re-install MIK Client.")]
        public void UpdateTPMFirmwareStopsAtTheFirstFailingStep(string target, string reboot, string chip, bool unsignedTool, int code, string info)
        {
            // Guards that no row asks for a reboot, ignoring case (the last row uses False), so
            // RebootSystem stays unreachable.
            Assert.NotEqual("true", reboot?.ToLowerInvariant());
            Machine(chip);
            if (unsignedTool)
            {
                string mik = Path.Combine(dir, "HP", "HP MIK Client");
                Directory.CreateDirectory(mik);
                // A file with the tool's name but no valid signature, so lookup succeeds and the
                // run stops at the signature check (-105).
                File.WriteAllText(Path.Combine(mik, "TPMConfig.exe"), "MZ not signed");
                Environment.SetEnvironmentVariable("ProgramW6432", dir);
            }
            // A null reboot omits the parameter. A missing reboot, an unknown target like TPM3.0
            // and a non-boolean reboot all give code 1 with the same info.
            string parameters = "<param name='targetVersion' value='" + target + "'/>" + (reboot == null ? "" : "<param name='reboot' value='" + reboot + "'/>");
            List<XElement> r = Call(Exec, "<siam><exec method='UpdateTPMFirmware'>" + parameters + "</exec></siam>");
            Assert.Equal(new[] { code.ToString(), info }, new[] { (string)r[0].Attribute("code"), (string)r[0].Attribute("info") });
        }

        [Fact]
        public void SetComponentManagedModeStoresTheModeAndNestedPutRunsFirst()
        {
            List<XElement> r = Call(Exec, "<siam><exec method='SetComponentManagedMode'><param name='managed' value='true'/></exec></siam>");
            Assert.Equal("0", (string)r[0].Attribute("code"));
            Assert.True(State.IsManaged);
            // A managed parameter that is no boolean, or none, is refused (code 1) and leaves the mode as it was.
            r = Call(Exec, "<siam><exec method='SetComponentManagedMode'><param name='managed' value='false'/></exec>"
                + "<exec method='SetComponentManagedMode'><param name='managed' value='yes'/></exec><exec method='SetComponentManagedMode'/></siam>");
            // Requests in one document run in order: false succeeds, then yes and the missing
            // parameter each fail, so the mode stays false.
            Assert.Equal(new[] { "0", "1", "1" }, Values(r, "code"));
            Assert.False(State.IsManaged);

            // The put parameter carries an escaped siam document whose unknown Inner item logs
            // Item not recognized; the outer exec of method Other returns code 1.
            r = Call(Exec, "<siam><exec method='Other'><param name='put' value='&lt;siam&gt;&lt;put name=\"Inner\" value=\"1\"/&gt;&lt;/siam&gt;'/></exec></siam>");
            Assert.Equal("1", (string)r[0].Attribute("code"));
            int put = log.IndexOf("Item not recognized: Inner");
            // A lower bound of 0 requires the nested put's line to exist (IndexOf gives -1
            // otherwise), and the upper bound requires it before the directive for Other is added.
            Assert.InRange(put, 0, log.FindIndex(l => l.StartsWith("Adding directive") && l.Contains("Other")));
        }
    }
}
