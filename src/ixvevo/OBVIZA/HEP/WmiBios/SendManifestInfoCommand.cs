/*
 * Sequential struct with one-byte packing that carries manifest metadata: a counter, a 16-bit
 * total size and a 32-byte hash.
 */
using System.Runtime.InteropServices;

namespace ixvevo.OBVIZA.HEP.WmiBios
{
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct SendManifestInfoCommand
	{
		public uint HepManifestCounter;
		public ushort TotalManifestSize;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
		public byte[] ManifestDataHash;
	}
}
