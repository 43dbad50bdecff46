/*
 * Sequential struct with one-byte packing, laid out for marshalling a provisioning command: two
 * 256-byte arrays come first, then the timeouts, the restart limit and a flag.
 */
using System.Runtime.InteropServices;

namespace ixvevo.OBVIZA.HEP.WmiBios
{
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct ProvisionHepCommand
	{
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
		public byte[] SignedActivationNonce;
		[MarshalAs(UnmanagedType.ByValArray, SizeConst = 256)]
		public byte[] HepTransportMod;
		public uint HEP1stHeartbeatTimeout;
		public uint HEPHeartbeatTimeout;
		public ushort HEPRestartMax;
		/// <summary>
		/// Marshals as a single byte instead of the default four-byte Win32 BOOL.
		/// </summary>
		[MarshalAs(UnmanagedType.U1)]
		public bool EnableWPBT;
	}
}
