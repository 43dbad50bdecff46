using ixvevo.OBVIZA.HEP.Bios;
using System.Management;

namespace ixvevo.OBVIZA.HEP.WmiBios
{
	interface IP21WmiBios
	{
		/// <summary>
		/// Outcomes come back as BiosReturnCode, and the state comes through the out parameter.
		/// </summary>
		BiosReturnCode GetP21State(out P21State state);
		BiosReturnCode ProvisionP21PublicKeys(byte[] p21SignedNonce, byte[] p21SignMod, byte[] p21KekMod);
		BiosReturnCode UpdateDeprovisionP21PublicKeys(UpdateDeprovisionP21PublicKeysCommand command, byte[] commandSignature);
	}
}
