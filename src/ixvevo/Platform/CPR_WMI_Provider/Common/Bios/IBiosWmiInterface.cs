/*
 * Runs one BIOS WMI command, giving an int result, a BIOS return code and output bytes.
 */
namespace ixvevo.Platform.CPR_WMI_Provider.Common.Bios
{
	public interface IBiosWmiInterface
	{
		bool SupportedSystem { get; }

		int ExecuteWmiMethod(BiosCommands cmd, uint cmdType, uint sizeIn, SizeOut sizeOut,
			out BiosReturnCode returnCode, byte[] dataIn, out byte[] dataOut);
	}
}
