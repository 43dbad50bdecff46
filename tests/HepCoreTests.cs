/*
 * Runs CoreFeatures against HepMachine.xml. Constructing it reads the provider properties and
 * registers them under a registry key. The static get answers named properties item by item, and
 * the static exec runs provisioning methods that send payloads through the firmware interface.
 * Item codes and info texts are compared against ItemDispositionCode values and the SiamDirective
 * dictionary. The exec test also edits the machine file's return code to show how a firmware
 * refusal stops the rest of a method.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using com.hp.dfm.blackjack.provider.core;
using com.hp.siam;
using Microsoft.Win32;
using Xunit;

namespace Tests
{
    /// <summary>SW_HPHepCore over a stand-in machine with a provisioned P21 state.</summary>
    public class HepCoreTests
    {
        private const string Key = @"SOFTWARE\HP\SIAM\Providers\HEP-Core-provider";

        private static string B64(byte value, int size) => Convert.ToBase64String(Enumerable.Repeat(value, size).ToArray());

        [Fact]
        public void EnumDecodesP21StateAndFirstConstructionRegisters()
        {
            Env.Machine("HepMachine.xml");
            Registry.LocalMachine.DeleteSubKeyTree(Key, false);
            // DeleteSubKeyTree with false does not throw when the key is missing. IsRegistered is
            // reset through reflection so that the constructor below acts as the first
            // registration.
            typeof(State).GetProperty("IsRegistered").SetValue(null, false);

            var core = new CoreFeatures();

            // Provisioned 1 and Counter 5 come from the P21 state in the machine file.
            Assert.Equal(new object[] { "HP Inc", "HP HEP Core Provider", "a8632e7e-2c66-4922-aac8-59b10d40418f", "1.2", 1, "hep:true,cpr:false", 5 },
                new object[] { core.Publisher, core.Description, core.ID, core.Version, core.Provisioned, core.Features, core.Counter });
            Assert.False(string.IsNullOrEmpty(core.ProviderVersion));
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(Key))
            {
                // Construction stores the provider ID as CorrelationId under the key, and the
                // version as Version.
                Assert.Equal("a8632e7e-2c66-4922-aac8-59b10d40418f", key.GetValue("CorrelationId"));
                Assert.Equal("1.2", key.GetValue("Version"));
            }
            Assert.True(State.IsRegistered);
        }

        [Fact]
        public void GetAnswersEachNameInRequestOrder()
        {
            Env.Machine("HepMachine.xml");
            // Names are in mixed case, such as provisioned and COUNTER, and Color is a name the
            // provider does not know.
            string doc = "<siam><get name='COUNTER'/><get name='provisioned'/><get name='VERSION'/><get name='FEATURES'/>"
                       + "<get name='ID'/><get name='PROVIDERVERSION'/><get name='DESCRIPTION'/><get name='Color'/></siam>";

            // get returns 0 even with an unknown name, because failures are reported per item.
            Assert.Equal(0, CoreFeatures.get(doc, out string response));

            var items = Env.Items(response);
            Assert.Equal(new[] { "COUNTER", "provisioned", "VERSION", "FEATURES", "ID", "PROVIDERVERSION", "DESCRIPTION", "Color" },
                items.Select(i => (string)i.Attribute("name")));
            Assert.Equal(new[] { "5", "1", "1.2", "hep:true,cpr:false", "a8632e7e-2c66-4922-aac8-59b10d40418f" },
                items.Take(5).Select(i => (string)i.Attribute("value")));
            // Item 5, PROVIDERVERSION, is left out of the value checks.
            Assert.Equal("HP HEP Core Provider", (string)items[6].Attribute("value"));
            // Only Color fails, with code 3, and its info is the dictionary text for
            // INVALID_PROPERTY.
            Assert.Equal(new[] { "0", "0", "0", "0", "0", "0", "0", "3" }, items.Select(i => (string)i.Attribute("code")));
            Assert.Equal(SiamDirectiveText(ItemDispositionCode.INVALID_PROPERTY), (string)items[7].Attribute("info"));
        }

        [Theory]
        [InlineData("<siam rollback='true'><get name='VERSION'/></siam>", 4)]   // INVALID_ROLLBACK_GET
        [InlineData("VERSION", 1)]                                              // the parser's Failure
        public void GetRefusesRollbackAndNonGetDocuments(string doc, int code)
        {
            Env.Machine("HepMachine.xml");
            Assert.Equal(code, CoreFeatures.get(doc, out string response));
            // Both refusals leave the response as an empty string.
            Assert.Equal("", response);
        }

        [Fact]
        public void ExecSendsKeysToTheDeviceAndReportsFirmwareCodes()
        {
            string machine = Env.Machine("HepMachine.xml");
            // The deprovision's new value is 10 bytes rather than 260, and erase is not a known
            // method.
            string doc = "<siam>"
                + $"<exec method='set-blackjack-initial-provision'><param name='pKEK' value='{B64(0x4B, 16)}'/><param name='sKEK' value='{B64(0xB1, 260)}'/><param name='newPublicKey' value='{B64(0x51, 256)}'/></exec>"
                + $"<exec method='set-blackjack-update-provision'><param name='new' value='{B64(0xB2, 260)}'/><param name='old' value='{B64(0x52, 256)}'/></exec>"
                + $"<exec method='set-blackjack-deprovision'><param name='new' value='{B64(0xB3, 10)}'/><param name='old' value='{B64(0x53, 256)}'/></exec>"
                + "<exec method='set-blackjack-erase'/></siam>";

            Assert.Equal(0, CoreFeatures.exec(doc, out string response));

            var items = Env.Items(response);
            // Each exec gets one item: the two provisions succeed, the deprovision gets 5 and
            // erase gets 2.
            Assert.Equal(new[] { "0", "0", "5", "2" }, items.Select(i => (string)i.Attribute("code")));
            Assert.Equal(SiamDirectiveText(ItemDispositionCode.MISMATCHED_ARGUMENT_TYPES), (string)items[2].Attribute("info"));
            Assert.Equal(SiamDirectiveText(ItemDispositionCode.UNKNOWN_METHOD), (string)items[3].Attribute("info"));
            // The KEK follows a 65-byte empty bap header; the last key update sent signature then blob.
            Assert.Equal(new byte[65].Concat(Enumerable.Repeat((byte)0x4B, 16)), Convert.FromBase64String(Env.Received(machine, 0x11).Value));
            // Command type 0x12 still holds the update's payload, so the deprovision with the
            // wrong size sent nothing.
            Assert.Equal(Enumerable.Repeat((byte)0x52, 256).Concat(Enumerable.Repeat((byte)0xB2, 260)),
                Convert.FromBase64String(Env.Received(machine, 0x12).Value));

            // The firmware refuses the KEK: its code is reported and the key update is not attempted.
            XDocument file = XDocument.Load(machine);
            // The first 0x11 call is given the firmware code 0x1001.
            file.Descendants("bioscall").First(c => (string)c.Attribute("commandType") == "0x11").SetAttributeValue("returnCode", "0x1001");
            file.Save(machine);
            string received = Env.Received(machine, 0x12).Value;
            // The string is cut after the first closing exec tag, which is seven characters long,
            // so only the initial provision remains.
            Assert.Equal(0, CoreFeatures.exec(doc.Substring(0, doc.IndexOf("</exec>") + 7) + "</siam>", out response));
            // The code 0x1001 appears in the item in decimal as 4097.
            Assert.Equal("4097", (string)Env.Items(response)[0].Attribute("code"));
            Assert.Equal(received, Env.Received(machine, 0x12).Value);

            // A machine without the firmware interface: the failed call is no success.
            Env.Machine(null);
            CoreFeatures.exec(doc.Substring(0, doc.IndexOf("</exec>") + 7) + "</siam>", out response);
            // Without the interface, the item code is 65535.
            Assert.Equal("65535", (string)Env.Items(response)[0].Attribute("code"));
        }

        private static string SiamDirectiveText(ItemDispositionCode code) => com.hp.siam.models.SiamDirective.ItemDispositionCodeDictionary[code];
    }
}
