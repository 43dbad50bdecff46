/*
 * Internal contract that passes each recovery command object to the BIOS together with its signed
 * byte form, plus state and OS-image settings queries; every call reports a BiosReturnCode, and
 * the queries hand back their data through out parameters.
 */
namespace ixvevo.Platform.CPR_WMI_Provider.Common.Bios
{
	internal interface ICprWmiBios
	{
		BiosReturnCode ProvisionCprRecoveryEnvironment(ProvisionCprRecoveryEnvironmentCommand command, byte[] signedCommand);
		BiosReturnCode ProvisionCprOsImage(ProvisionCprOsImageCommand command, byte[] signedCommand);
		BiosReturnCode GetBiosCprState(out BiosCprState biosCprState);
		BiosReturnCode DeprovisionCpr(DeprovisionCprCommand command, byte[] signedCommand);
		BiosReturnCode ConfigureCpr(ConfigureCprCommand command, byte[] signedCommand);
		BiosReturnCode ScheduleCpr(ScheduleCprCommand command, byte[] signedCommand);
		BiosReturnCode GetCprCustomOsSettings(out string osRecoveryImageUrl,
			out string osRecoveryImageUsername, out ushort osRecoveryImageProvisioningVersion);
	}
}
