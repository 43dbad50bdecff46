/*
 * Declares the public ProvisionCprRecoveryEnvironmentCommand class, which has no members yet.
 */
namespace ixvevo.Platform.CPR_WMI_Provider.Common.Bios
{
	public class ProvisionCprRecoveryEnvironmentCommand
	{
	}
}
