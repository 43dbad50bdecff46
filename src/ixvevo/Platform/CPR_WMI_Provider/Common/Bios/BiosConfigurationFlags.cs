/*
 * BIOS configuration bit flags held in one 32-bit value; members combine by bitwise OR.
 */
using System;

namespace ixvevo.Platform.CPR_WMI_Provider.Common.Bios
{
	[Flags]
	public enum BiosConfigurationFlags : uint
	{
		EnableNetworkBasedRecovery = 1,
		EnableWifi = 2,
		EnableMobileDeviceSupport = 4,
		Reserved = 8,
		AtaSecurityEraseUnitNormalMode = 0x10,
		AtaSecurityEraseUnitCryptoMode = 0x20
	}
}
