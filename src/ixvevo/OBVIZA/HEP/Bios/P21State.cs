/*
 * Decodes the 1024-byte P21 state record the BIOS returns for GetP21State into typed fields, or
 * builds one from values a caller supplies.
 */
using ixvevo.OBVIZA.HEP.Bios;
using ixvevo.OBVIZA.HEP.Helper;
using System;

namespace ixvevo.OBVIZA.HEP.Bios
{
    public class P21State
    {

        //
        // Returned with Bios data.
        //
        public P21ProvisionState ProvisionState { get; private set; } = P21ProvisionState.NotSupported;
        public byte MajorVersion { get; private set; }
        public byte MinorVersion { get; private set; }
        public byte ByteReserved { get; private set; }
        public byte[] Capabilities { get; private set; } = new byte[4];
        public byte[] Counter { get; private set; } = new byte[4];
        public byte[] ProvisioningNonce { get; private set; } = new byte[32];
        public byte[] P21Sign { get; private set; } = new byte[256];
        public byte[] P21Kek { get; private set; } = new byte[256];
        public byte[] Reserved { get; private set; } = new byte[472];

        /// <summary>
        /// Reads at most 1024 bytes (40 + 256 + 256 + 472), so it fits the SIZE_1024 response.
        /// Bytes 8 to 39 hold ProvisioningNonce; Counter is read from its first four bytes.
        /// </summary>
        public static P21State FromBiosBlob(byte[] data)
        {
            P21State state = new P21State();

            // A single byte holds the state, so NotSupported (0xFFFF) only survives as the default
            // when no blob is parsed.
            state.ProvisionState = (P21ProvisionState)data[0];
            state.MajorVersion = data[1];
            state.MinorVersion = data[2];
            state.ByteReserved = data[3];


            System.Array.Copy(data, 4, state.Capabilities, 0, state.Capabilities.Length);
            System.Array.Copy(data, 8, state.Counter, 0, state.Counter.Length);
            System.Array.Copy(data, 8, state.ProvisioningNonce, 0, state.ProvisioningNonce.Length);
            System.Array.Copy(data, 40, state.P21Sign, 0, state.P21Sign.Length);
            // Each offset is derived from the previous sizes: P21Kek starts at 40 + 256 = 296 and
            // Reserved at 296 + 256 = 552, ending at 1024. A shorter blob makes a copy throw.
            System.Array.Copy(data, 40+state.P21Sign.Length, state.P21Kek, 0, state.P21Kek.Length);
            System.Array.Copy(data, 40 + state.P21Sign.Length + state.P21Kek.Length, state.Reserved, 0, state.Reserved.Length);

            return state;
        }

        public P21State()
        {

        }

        /// <summary>
        /// Fields not passed in keep their defaults: ByteReserved is 0, and Capabilities, Counter
        /// and Reserved stay zero-filled. The arrays given are stored by reference.
        /// </summary>
        public P21State(
            P21ProvisionState provisionState,
            byte majorVersion,
            byte minorVersion,
            byte [] provisioningNonce,
            byte[] p21SignMod,
            byte[] p21KekMod
            )
        {
            this.ProvisionState = provisionState;
            this.MajorVersion = majorVersion;
            this.MinorVersion = minorVersion;
            this.ProvisioningNonce = provisioningNonce;
            this.P21Sign = p21SignMod;
            this.P21Kek = p21KekMod;
        }
    }
}
