/*
 * Declares BIOS HEP operations that each return a BiosReturnCode. Reads deliver their results
 * through out parameters, and four of the methods pair a command struct with a separate signed
 * byte array.
 */
using ixvevo.OBVIZA.HEP.Bios;
using System.Management;
namespace ixvevo.OBVIZA.HEP.WmiBios
{
	internal interface IHepWmiBios
	{
		BiosReturnCode GetBiosHepState(out BiosHepState biosHepState);
		BiosReturnCode ProvisionHep(ProvisionHepCommand command, byte[] signedCommand);
		BiosReturnCode DeactivateHep(DeactivateHepCommand command, byte[] signedCommand);
		BiosReturnCode SendManifest(SendManifestCommand command, byte[] signedCommand);
		BiosReturnCode SendManifestInfo(SendManifestInfoCommand command, byte[] signedCommand);
		BiosReturnCode HepSendManifestData(byte[] manifestData);
		BiosReturnCode GetHepManifest(out byte[] manifestBytes);
	}
}
