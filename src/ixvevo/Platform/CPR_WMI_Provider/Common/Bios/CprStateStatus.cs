/*
 * Three state codes stored as a 32-bit unsigned value, starting at zero.
 */
namespace ixvevo.Platform.CPR_WMI_Provider.Common.Bios
{
	public enum CprStateStatus : uint
	{
		Disabled = 0x0,
		Suspended = 0x1,
		Activated = 0x2
	}
}
