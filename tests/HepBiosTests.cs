/*
 * Exercises two BiosWmiInterface implementations, one from each namespace, and P21WmiBios against
 * the machine file named by WMI_REPOSITORY. That file supplies each call's firmware return code
 * and output, and records what each call sent under bioscall/received. The types are created by
 * full name through reflection and called through Env.Call. The tests decode the returned state
 * blobs, check the paths where data comes back null, and check the 0x35 result on a machine
 * without the interface. They also rebuild the exact payload layouts of the P21 commands, confirm
 * that size checks stop a call before anything is sent, and confirm packed struct sizes.
 */
using System;
using System.Linq;
using System.Runtime.InteropServices;
using ixvevo.OBVIZA.HEP.Bios;
using ixvevo.OBVIZA.HEP.Helper;
using ixvevo.OBVIZA.HEP.WmiBios;
using Xunit;
using HepCommon = com.hp.dfm.blackjack.provider.hep.Common.Bios;

namespace Tests
{
    /// <summary>The HEP and OBVIZA HEP libraries' BIOS interface over the WMI stand-in (tests/HepBiosMachine.xml), the OBVIZA HEP library's P21 calls.</summary>
    public class HepBiosTests
    {
        private const string HepCommonBios = "com.hp.dfm.blackjack.provider.hep.Common.Bios.BiosWmiInterface", ObvizaBios = "ixvevo.OBVIZA.HEP.Bios.BiosWmiInterface";

        private static IBiosWmiInterface Bios(string type) => (IBiosWmiInterface)Activator.CreateInstance(Env.Type(type));
        /// <summary>
        /// P21WmiBios is built with one constructor argument, which is passed null.
        /// </summary>
        private static object P21() => Activator.CreateInstance(Env.Type("ixvevo.OBVIZA.HEP.WmiBios.P21WmiBios"), new object[] { null });
        private static byte[] Fill(int length, byte value) => Enumerable.Repeat(value, length).ToArray();
        /// <summary>
        /// Decodes the base64 payload recorded for that command type. Received returns null when
        /// nothing was sent, so this helper is used only after a send.
        /// </summary>
        private static byte[] Data(string machine, uint type) => Convert.FromBase64String(Env.Received(machine, type).Value);

        [Fact]
        public void HepCallsReturnKeptCodeAndDataAndStatesDecode()
        {
            string machine = Env.Machine("HepBiosMachine.xml");
            IBiosWmiInterface bios = Bios(HepCommonBios);
            Assert.True(bios.SupportedSystem);
            // The method itself returns 0, while the firmware result arrives in code. SIZE_1024
            // yields a 1024-byte buffer.
            Assert.Equal(0, bios.ExecuteWmiMethod(BiosCommands.Hep, 0, 0, SizeOut.SIZE_1024, out BiosReturnCode code, new byte[0], out byte[] data));
            Assert.Equal(BiosReturnCode.Success, code);
            Assert.Equal(1024, data.Length);
            Assert.Equal("U0VDVQ==", Env.Received(machine, 0).Attribute("sign").Value);   // "SECU"
            var hepState = HepCommon.BiosHepState.FromBiosBlob(data);
            // The expected values are those the machine file returns for command type 0, read back
            // through FromBiosBlob.
            Assert.Equal(new object[] { HepActivationState.Activated, (byte)5, (ushort)1, 65536u, 300u, (byte)0xAB, (byte)0xCD, (byte)0x58 },
                new object[] { hepState.ActivationState, hepState.MinorVersion, hepState.HepRestartCount, hepState.MaxSupportedManifestSize, hepState.Hep1stHeartbeatTimeout,
                    hepState.Sha256HepTransportPublicKeyModulus[0], hepState.SHA256Manifest[0], hepState.ForcedShutdownTimeout[0] });

            bios = Bios(ObvizaBios);
            Assert.True(bios.SupportedSystem);
            Assert.Equal(0, bios.ExecuteWmiMethod(BiosCommands.Hep, 0, 0, SizeOut.SIZE_128, out code, new byte[0], out data));
            var obvizaState = BiosHepState.FromBiosBlob(data);
            // This implementation honours SIZE_128 and is decoded with the other namespace's
            // BiosHepState, whose fields differ.
            Assert.Equal(new object[] { 128, HepActivationState.Activated, true, (ushort)3, 2048u, 60u, (byte)0xCD },
                new object[] { data.Length, obvizaState.ActivationState, obvizaState.HepPersistenceEnabledWPBT, obvizaState.HepRestartMax, obvizaState.ManifestSize, obvizaState.HepHeartbeatTimeout, obvizaState.Reserved[0] });
            Assert.Equal(0, bios.ExecuteWmiMethod(BiosCommands.Hep, 0x10, 0, SizeOut.SIZE_1024, out code, new byte[0], out data));
            var p21 = P21State.FromBiosBlob(data);
            Assert.Equal(new object[] { P21ProvisionState.Provisioned, (byte)1, (byte)7, (byte)0x11, (byte)0x22 },
                new object[] { p21.ProvisionState, p21.MajorVersion, p21.Counter[0], p21.P21Sign[0], p21.P21Kek[0] });
            // The provisioning nonce is the 32 bytes starting at offset 8 of the P21 blob.
            Assert.Equal(data.Skip(8).Take(32), p21.ProvisioningNonce);
        }

        [Theory]
        [InlineData(HepCommonBios)]
        [InlineData(ObvizaBios)]
        public void DeviceErrorOrNoOutputGivesNoData(string type)
        {
            Env.Machine("HepBiosMachine.xml");
            IBiosWmiInterface bios = Bios(type);
            Assert.Equal(0, bios.ExecuteWmiMethod(BiosCommands.Hep, 1, 0, SizeOut.SIZE_1024, out BiosReturnCode code, new byte[0], out byte[] data));
            Assert.Equal(BiosReturnCode.HepNotActivated, code);
            // A non-success firmware code leaves data null instead of a partial buffer.
            Assert.Null(data);
            Assert.Equal(0, bios.ExecuteWmiMethod(BiosCommands.Hep, 0, 2, SizeOut.SIZE_0, out code, new byte[] { 1, 2 }, out data));
            Assert.Equal(BiosReturnCode.Success, code);
            // SIZE_0 on success also gives null, not an empty array.
            Assert.Null(data);
        }

        [Theory]
        [InlineData(HepCommonBios)]
        [InlineData(ObvizaBios)]
        public void MachineWithoutBiosInterfaceIsUnsupported(string type)
        {
            Env.Machine(null);
            IBiosWmiInterface bios = Bios(type);
            Assert.False(bios.SupportedSystem);
            // With no machine file, SupportedSystem is false and the call returns 0x35 rather than
            // 0.
            Assert.Equal(0x35, bios.ExecuteWmiMethod(BiosCommands.Hep, 0, 0, SizeOut.SIZE_1024, out BiosReturnCode code, new byte[0], out byte[] data));
        }

        [Fact]
        public void P21CallsSendTheirLayoutsAndReturnTheDeviceCode()
        {
            string machine = Env.Machine("HepBiosMachine.xml");
            object bios = P21();
            var args = new object[] { null };
            Assert.Equal(BiosReturnCode.Success, Env.Call(bios, null, "GetP21State", args));
            // After the call, args[0] holds the P21State written to the out parameter.
            Assert.Equal(P21ProvisionState.Provisioned, ((P21State)args[0]).ProvisionState);

            byte[] nonce = Fill(256, 1), sign = Fill(256, 2), kek = Fill(256, 3);
            // The device answers P21AlreadyProvisioned, yet all 768 bytes were still sent: nonce,
            // sign and kek, 256 bytes each, in that order.
            Assert.Equal(BiosReturnCode.P21AlreadyProvisioned, Env.Call(bios, null, "ProvisionP21PublicKeys", nonce, sign, kek));
            Assert.Equal("768", Env.Received(machine, 0x11).Attribute("size").Value);
            Assert.Equal(nonce.Concat(sign).Concat(kek), Data(machine, 0x11));
            Env.Call(bios, null, "ProvisionP21Kek", Fill(10, 4), Fill(100, 5));   // bap length, bap padded to 64, KEK
            // A 10-byte bap gives 1 length byte, the 10 bap bytes, 54 zeros to fill 64, then 100
            // KEK bytes, 165 bytes in all.
            Assert.Equal(new byte[] { 10 }.Concat(Fill(10, 4)).Concat(new byte[54]).Concat(Fill(100, 5)), Data(machine, 0x11));
            Env.Call(bios, null, "ProvisionP21Kek", null, Fill(4031, 6));
            // A null bap sends 65 zero bytes. Adding a 4031-byte KEK makes 4096 bytes, and one
            // byte more is refused in the next test.
            Assert.Equal(new byte[65].Concat(Fill(4031, 6)), Data(machine, 0x11));

            byte[] blob = Fill(260, 7), signature = Fill(256, 8);
            Assert.Equal(BiosReturnCode.Success, Env.Call(bios, null, "UpdateP21SignPublicKey", blob, signature));
            // UpdateP21SignPublicKey sends the 256-byte signature before the 260-byte blob.
            Assert.Equal(signature.Concat(blob), Data(machine, 0x12));
            var command = new UpdateDeprovisionP21PublicKeysCommand { TimeStamp = 0x01020304, P21Sign = Fill(256, 9) };
            Env.Call(bios, null, "UpdateDeprovisionP21PublicKeys", command, signature);
            // The timestamp 0x01020304 goes out little-endian as 4,3,2,1, between the signature
            // and the 256-byte P21Sign.
            Assert.Equal(signature.Concat(new byte[] { 4, 3, 2, 1 }).Concat(command.P21Sign), Data(machine, 0x12));
        }

        [Fact]
        public void P21WrongSizesAreRefused()
        {
            string machine = Env.Machine("HepBiosMachine.xml");
            object bios = P21();
            // Key sizes other than 256 throw ArgumentException here, while the other methods below
            // return InvalidDataSize instead.
            Assert.Throws<ArgumentException>(() => Env.Call(bios, null, "ProvisionP21PublicKeys", Fill(255, 1), Fill(256, 1), Fill(256, 1)));
            Assert.Throws<ArgumentException>(() => Env.Call(bios, null, "ProvisionP21PublicKeys", Fill(256, 1), Fill(256, 1), Fill(0, 1)));
            // A bap of 65 bytes does not fit the 64-byte field.
            Assert.Equal(BiosReturnCode.InvalidDataSize, Env.Call(bios, null, "ProvisionP21Kek", Fill(65, 1), Fill(1, 1)));
            // The 65 header bytes plus 4032 make 4097, one byte over 4096.
            Assert.Equal(BiosReturnCode.InvalidDataSize, Env.Call(bios, null, "ProvisionP21Kek", null, Fill(4032, 1)));
            Assert.Equal(BiosReturnCode.InvalidDataSize, Env.Call(bios, null, "UpdateP21SignPublicKey", Fill(259, 1), Fill(256, 1)));
            Assert.Equal(BiosReturnCode.InvalidDataSize, Env.Call(bios, null, "UpdateP21SignPublicKey", Fill(260, 1), Fill(255, 1)));
            // No size error reached the device: neither command type has a recorded call.
            Assert.Null(Env.Received(machine, 0x11));
            Assert.Null(Env.Received(machine, 0x12));
        }

        [Fact]
        public void ManifestCommandAndPackedStructsHaveDocumentedSizes()
        {
            // GetBytes writes the kind as two little-endian bytes, the timestamp as four, and the
            // manifest length as two (3,0), followed by the manifest itself.
            Assert.Equal(new byte[] { 4, 0, 4, 3, 2, 1, 3, 0, 9, 8, 7 },
                new SendManifestCommand { HepCommandWmiKind = 4, TimeStamp = 0x01020304, Manifest = new byte[] { 9, 8, 7 } }.GetBytes());
            // A command without a manifest throws exactly Exception, not a subclass, which is what
            // Assert.Throws checks for.
            Assert.Throws<Exception>(() => new SendManifestCommand().GetBytes());
            byte[] provision = ByteHelper.GetBytes(new ProvisionHepCommand { SignedActivationNonce = Fill(256, 1), HepTransportMod = Fill(256, 2),
                HEP1stHeartbeatTimeout = 300, HEPHeartbeatTimeout = 60, HEPRestartMax = 3, EnableWPBT = true });
            // From byte 511 on: the last modulus byte 2, then 300 as four little-endian bytes
            // (44,1,0,0), 60 as four bytes, restart max 3 as two bytes, and the WPBT flag as one
            // byte, so 512+4+4+2+1 = 523.
            Assert.Equal(new byte[] { 2, 44, 1, 0, 0, 60, 0, 0, 0, 3, 0, 1 }, provision.Skip(511));   // 523 bytes
            // UpdateDeprovisionP21PublicKeysCommand is the 4-byte timestamp plus the 256-byte key,
            // 260 bytes with no padding.
            Assert.Equal(new[] { 6, 38, 260 }, new[] { Marshal.SizeOf(typeof(DeactivateHepCommand)),
                Marshal.SizeOf(typeof(SendManifestInfoCommand)), Marshal.SizeOf(typeof(UpdateDeprovisionP21PublicKeysCommand)) });
        }
    }
}
