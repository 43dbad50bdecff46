/*
 * Decodes the fixed-layout HEP state record the BIOS returns into typed properties, or builds one
 * directly from values. FromBiosBlob reads each field at a fixed offset from a 128-byte buffer,
 * which matches the SIZE_128 reply size. The parameterized constructor fills the same properties
 * but leaves Capabilities and Reserved untouched.
 */
using System.Security.Cryptography;
using ixvevo.OBVIZA.HEP.Helper;

namespace ixvevo.OBVIZA.HEP.Bios
{
    public class BiosHepState
    {
        //
        // Returned with Bios data.
        //
        public HepActivationState ActivationState { get; private set; } = HepActivationState.NotSupported;  
        public byte MajorVersion { get; private set; }      
        public byte MinorVersion { get; private set; }    
        public bool HepPersistenceEnabledWPBT { get; private set; }       
        /// <summary>
        /// The default arrays are zero-filled and sized to their slots in the blob: 4, 32, 32 and
        /// 36 bytes.
        /// </summary>
        public byte[] Capabilities { get; private set; } = new byte[4];    
        public byte[] ActivationNonce { get; private set; } = new byte[32];    
        public ushort HepRestartMax { get; private set; }      
        public ushort HepRestartCount { get; private set; }       
        public uint MaxSupportedManifestSize { get; private set; }    
        public uint ManifestSize { get; private set; }       
        public uint Hep1stHeartbeatTimeout { get; private set; }   
        public uint HepHeartbeatTimeout { get; private set; }     
        public byte[] Sha256HepTransportPublicKeyModulus { get; private set; } = new byte[32];    
        public byte[] Reserved { get; private set; } = new byte[36];   

        public static BiosHepState FromBiosBlob(byte[] data)
        {
            BiosHepState hepState = new BiosHepState();

            // Only one byte is read, so a blob can carry states 0 to 255; NotSupported (0xFFFF)
            // appears only as the property default, never from parsing.
            hepState.ActivationState = (HepActivationState)data[0];
            hepState.MajorVersion = data[1];
            hepState.MinorVersion = data[2];

            //Boolean value, 0 when disabled, 1 when enabled
            hepState.HepPersistenceEnabledWPBT = (data[3] == 0x01);

            // Offsets run back to back: capabilities at 4 to 7, nonce at 8 to 39, then the 16-bit
            // restart fields at 40 and 42.
            System.Array.Copy(data, 4, hepState.Capabilities, 0, hepState.Capabilities.Length);
            System.Array.Copy(data, 8, hepState.ActivationNonce, 0, hepState.ActivationNonce.Length);

            // BitConverter decodes in the machine's byte order, which is little-endian on x86 and
            // x64 Windows; a data array shorter than 128 bytes makes these reads or the copies
            // throw.
            hepState.HepRestartMax = System.BitConverter.ToUInt16(data, 40);
            hepState.HepRestartCount = System.BitConverter.ToUInt16(data, 42);

            hepState.MaxSupportedManifestSize = System.BitConverter.ToUInt32(data, 44);
            hepState.ManifestSize = System.BitConverter.ToUInt32(data, 48);
            hepState.Hep1stHeartbeatTimeout = System.BitConverter.ToUInt32(data, 52);
            hepState.HepHeartbeatTimeout = System.BitConverter.ToUInt32(data, 56);

            // The 32-byte field ends at 91 and Reserved fills 92 to 127, the last byte of a
            // 128-byte record.
            System.Array.Copy(data, 60, hepState.Sha256HepTransportPublicKeyModulus, 0, hepState.Sha256HepTransportPublicKeyModulus.Length);
            System.Array.Copy(data, 92, hepState.Reserved, 0, hepState.Reserved.Length);

            return hepState;
        }

        public BiosHepState()
        {
        }

        public BiosHepState(
            HepActivationState activationState,
            byte majorVersion,
            byte minorVersion,
            bool enableWPBT,
            byte[] activationNonce,
            ushort hepRestartMax,
            ushort hepRestartCount,
            uint maxSupportedManifestSize,
            uint manifestSize,
            uint hep1stHeartbeatTimeout,
            uint hepHeartbeatTimeout,
            byte[] hepTransportMod)
        {
            this.ActivationState = activationState;
            this.MajorVersion = majorVersion;
            this.MinorVersion = minorVersion;
            this.HepPersistenceEnabledWPBT = enableWPBT;
            // Arrays passed in are stored as given, not copied, so later changes by the caller
            // show through these properties.
            this.ActivationNonce = activationNonce;
            this.HepRestartMax = hepRestartMax;
            this.HepRestartCount = hepRestartCount;
            this.MaxSupportedManifestSize = maxSupportedManifestSize;
            this.ManifestSize = manifestSize;
            this.Hep1stHeartbeatTimeout = hep1stHeartbeatTimeout;
            this.HepHeartbeatTimeout = hepHeartbeatTimeout;
            this.Sha256HepTransportPublicKeyModulus = hepTransportMod;
        }
    }
}
