/*
 * One-byte day mask: bits 0 to 6 run Sunday to Saturday, and bit 7 is EveryWeek.
 */
using System;

namespace ixvevo.Platform.CPR_WMI_Provider.Common.Bios
{
	[Flags]
	public enum CprScheduledDays : byte
	{
		Sunday = 1,
		Monday = 2,
		Tuesday = 4,
		Wednesday = 8,
		Thursday = 16,
		Friday = 32,
		Saturday = 64,
		EveryWeek = 128
	}
}
