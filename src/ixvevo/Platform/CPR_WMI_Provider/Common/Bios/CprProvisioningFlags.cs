/*
 * One-byte bit flags; DeprovisionCprCommand carries them as its single config byte.
 */
using System;

namespace ixvevo.Platform.CPR_WMI_Provider.Common.Bios
{
	[Flags]
	public enum CprProvisioningFlags : byte
	{
		CustomRecoveryEnvironment = 1,
		CustomOsImage = 2,
		ConfigurationData = 4,
		TriggerRecoveryData = 8,
		ScheduleRecoveryData = 16
	}
}
