/*
 * Output buffer sizes in bytes: 0, 4, 128, 1024 and 4096.
 */
namespace ixvevo.Platform.CPR_WMI_Provider.Common.Bios
{
	public enum SizeOut : uint
	{
		SIZE_0 = 0x0,
		SIZE_4 = 0x4,
		SIZE_128 = 0x80,
		SIZE_1024 = 0x400,
		SIZE_4096 = 0x1000
	}
}
