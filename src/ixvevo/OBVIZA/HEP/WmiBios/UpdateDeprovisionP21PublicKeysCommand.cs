/*
 * Sequential struct with one-byte packing that pairs a 32-bit timestamp with a 256-byte signature
 * array.
 */
using System.Runtime.InteropServices;

namespace ixvevo.OBVIZA.HEP.WmiBios
{
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct UpdateDeprovisionP21PublicKeysCommand
	{
		public int TimeStamp;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
		public byte[] P21Sign;
	}
}
