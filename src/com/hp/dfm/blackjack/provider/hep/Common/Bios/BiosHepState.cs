/*
 * Parses and holds a fixed 1024-byte state record. FromBiosBlob copies each field out of a raw
 * byte blob at fixed offsets into the private-set properties. The longer constructor sets only a
 * subset of the fields and leaves the rest at their zero-filled defaults. The arrays are sized to
 * their field widths, and the parser relies on those lengths to decide how many bytes to copy.
 */
using System;
using System.Management;
using com.hp.dfm.blackjack.provider.hep.Common.Logs;
using ixvevo.OBVIZA.HEP.Bios;

namespace com.hp.dfm.blackjack.provider.hep.Common.Bios
{
    public class BiosHepState
    {
        /// <summary>
        /// Stays NotSupported for an object made with the parameterless constructor until
        /// FromBiosBlob overwrites it.
        /// </summary>
        public HepActivationState ActivationState { get; private set; } = HepActivationState.NotSupported;
        public byte MajorVersion { get; private set; }
        public byte MinorVersion { get; private set; }
        public byte Flags { get; private set; }
        public byte[] Capabilities { get; private set; } = new byte[4];
        public byte[] ActivationNonce { get; private set; } = new byte[32];
        public ushort HepRestartMax { get; private set; }
        public ushort HepRestartCount { get; private set; }
        public uint MaxSupportedManifestSize { get; private set; }
        public uint ManifestSize { get; private set; }
        public uint Hep1stHeartbeatTimeout { get; private set; }
        public uint HepHeartbeatTimeout { get; private set; }
        public byte[] Sha256HepTransportPublicKeyModulus { get; private set; } = new byte[32];
        public byte[] SHA256Manifest { get; private set; } = new byte[32];
        public byte[] CommandCounter { get; private set; } = new byte[4];
        public byte[] ManifestCounter { get; private set; } = new byte[4];
        public byte[] HeartbeatCounter { get; private set; } = new byte[4];
        public byte[] AgentDataCounter { get; private set; } = new byte[4];
        public byte[] ForcedShutdownTimeout { get; private set; } = new byte[4];
        /// <summary>
        /// The 880 reserved bytes start at offset 144, so the whole record spans 1024 bytes.
        /// </summary>
        public byte[] Reserved { get; private set; } = new byte[880];

        public BiosHepState() { }

        /// <summary>
        /// Sets only the listed values and stores the caller's arrays by reference. Capabilities,
        /// SHA256Manifest, the four counters and Reserved keep their zero-filled defaults.
        /// </summary>
        public BiosHepState(
            HepActivationState activationState,
            byte majorVersion,
            byte minorVersion,
            byte flags,
            byte[] activationNonce,
            ushort hepRestartMax,
            ushort hepRestartCount,
            uint maxSupportedManifestSize,
            uint manifestSize,
            uint hep1stHeartbeatTimeout,
            uint hepHeartbeatTimeout,
            byte[] hepTransportMod,
            byte[] forcedShutdownTimeout)
        {
            ActivationState = activationState;
            MajorVersion = majorVersion;
            MinorVersion = minorVersion;
            Flags = flags;
            ActivationNonce = activationNonce;
            HepRestartMax = hepRestartMax;
            HepRestartCount = hepRestartCount;
            MaxSupportedManifestSize = maxSupportedManifestSize;
            ManifestSize = manifestSize;
            Hep1stHeartbeatTimeout = hep1stHeartbeatTimeout;
            HepHeartbeatTimeout = hepHeartbeatTimeout;
            ForcedShutdownTimeout = forcedShutdownTimeout;
            Sha256HepTransportPublicKeyModulus = hepTransportMod;
        }

        /// <summary>
        /// Reads fields at fixed offsets: single bytes at 0 to 3, Capabilities at 4, the 32-byte
        /// nonce at 8 to 39, two ushorts at 40 and 42, four uints at 44 to 59, two 32-byte hashes
        /// at 60 and 92, five 4-byte fields from 124 to 143 and Reserved from 144. data must hold
        /// at least 1024 bytes or Array.Copy throws; any extra bytes are ignored.
        /// </summary>
        public static BiosHepState FromBiosBlob(byte[] data)
        {
            var biosHepState = new BiosHepState();
            // Any byte value is cast, including ones that match no HepActivationState member.
            biosHepState.ActivationState = (HepActivationState)data[0];
            biosHepState.MajorVersion = data[1];
            biosHepState.MinorVersion = data[2];
            biosHepState.Flags = data[3];
            Array.Copy(data, 4, biosHepState.Capabilities, 0, biosHepState.Capabilities.Length);
            Array.Copy(data, 8, biosHepState.ActivationNonce, 0, biosHepState.ActivationNonce.Length);
            // BitConverter reads in the machine's byte order, which is little-endian on x86 and
            // x64 Windows.
            biosHepState.HepRestartMax = BitConverter.ToUInt16(data, 40);
            biosHepState.HepRestartCount = BitConverter.ToUInt16(data, 42);
            biosHepState.MaxSupportedManifestSize = BitConverter.ToUInt32(data, 44);
            biosHepState.ManifestSize = BitConverter.ToUInt32(data, 48);
            biosHepState.Hep1stHeartbeatTimeout = BitConverter.ToUInt32(data, 52);
            biosHepState.HepHeartbeatTimeout = BitConverter.ToUInt32(data, 56);
            Array.Copy(data, 60, biosHepState.Sha256HepTransportPublicKeyModulus, 0, biosHepState.Sha256HepTransportPublicKeyModulus.Length);
            Array.Copy(data, 92, biosHepState.SHA256Manifest, 0, biosHepState.SHA256Manifest.Length);
            Array.Copy(data, 124, biosHepState.CommandCounter, 0, biosHepState.CommandCounter.Length);
            Array.Copy(data, 128, biosHepState.ManifestCounter, 0, biosHepState.ManifestCounter.Length);
            Array.Copy(data, 132, biosHepState.HeartbeatCounter, 0, biosHepState.HeartbeatCounter.Length);
            Array.Copy(data, 136, biosHepState.AgentDataCounter, 0, biosHepState.AgentDataCounter.Length);
            Array.Copy(data, 140, biosHepState.ForcedShutdownTimeout, 0, biosHepState.ForcedShutdownTimeout.Length);
            Array.Copy(data, 144, biosHepState.Reserved, 0, biosHepState.Reserved.Length);
            return biosHepState;
        }
    }
}
