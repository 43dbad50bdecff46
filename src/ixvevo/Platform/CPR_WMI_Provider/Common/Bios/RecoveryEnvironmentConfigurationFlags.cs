/*
 * A 32-bit flag set with a single defined bit, value 1.
 */
using System;

namespace ixvevo.Platform.CPR_WMI_Provider.Common.Bios
{
	[Flags]
	public enum RecoveryEnvironmentConfigurationFlags : uint
	{
		IncludeDrDvd = 1
	}
}
