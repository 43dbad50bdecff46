namespace ixvevo.Platform.CPR_WMI_Provider.Common.Bios
{
	public enum BiosCommands : int
	{
		// Remarks: Read current value
		Read = 0x1,
		// Remarks: Write new value
		Write = 0x2,
		// Remarks: SS3
		Ss3 = 0x20006,
		// Remarks: P21
		P21 = 0x20010,
	}
}
