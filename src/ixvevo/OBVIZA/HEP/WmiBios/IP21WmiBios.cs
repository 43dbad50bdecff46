using ixvevo.OBVIZA.HEP.Bios;

namespace ixvevo.OBVIZA.HEP.WmiBios
{
    interface IP21WmiBios
    {
        /// <summary>
        /// Transfers the P21 Sign public key and P21KEK to BIOS. Part of the provisioning process.
        /// </summary>
        /// <param name="p21SignedNonce">The provisioning nonce signed with the P21Sign private key.</param>
        /// <param name="p21SignMod">The P21Sign public key modulus.</param>
        /// <param name="p21KekMod">The P21Kek public key modulus.</param>
        BiosReturnCode ProvisionP21PublicKeys(byte[] p21SignedNonce, byte[] p21SignMod, byte [] p21KekMod);

        /// <summary>
        /// Transfers the P21Kek to BIOS, preceded by the optional bap.
        /// </summary>
        /// <param name="bap">At most 64 bytes, or null.</param>
        /// <param name="p21Kek">P21Kek data.</param>
        BiosReturnCode ProvisionP21Kek(byte[] bap, byte[] p21Kek);

        /// <summary>
        /// Gets the P21 state.
        /// </summary>
        /// <param name="state">P21State structure.</param>
        BiosReturnCode GetP21State(out P21State state);

        /// <summary>
        /// The blob must be 260 bytes and the signature 256 bytes; any other size returns
        /// InvalidDataSize.
        /// </summary>
        BiosReturnCode UpdateP21SignPublicKey(byte[] p21Blob, byte[] p21Signature);
        BiosReturnCode UpdateDeprovisionP21PublicKeys(UpdateDeprovisionP21PublicKeysCommand command, byte[] commandSignature);
    }
}
