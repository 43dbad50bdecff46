/*
 * Converts a deprovision command to and from five bytes: a 32-bit recovery counter in machine byte
 * order, then one byte of provisioning flags.
 */
using System;
using com.hp.dfm.blackjack.provider.hep.Common.Bios;

namespace ixvevo.Platform.CPR_WMI_Provider.Common.Bios
{
	public class DeprovisionCprCommand
	{
		public uint OsRecoveryCounter = 0;
		public CprProvisioningFlags DeprovisionConfig = 0;

		/// <summary>
		/// Reads only the first five bytes; a shorter array throws.
		/// </summary>
		public static DeprovisionCprCommand FromBytes(Byte[] commandBytes)
		{
			return new DeprovisionCprCommand
			{
				OsRecoveryCounter = BitConverter.ToUInt32(commandBytes, 0),
				DeprovisionConfig = (CprProvisioningFlags)commandBytes[4]
			};
		}

		public byte[] GetBytes()
		{
			byte[] osRecoveryCounterBytes = BitConverter.GetBytes(OsRecoveryCounter);
			byte[] deprovisionConfigBytes = new byte[1] { (byte)DeprovisionConfig };
			return ByteHelper.Combine(osRecoveryCounterBytes, deprovisionConfigBytes);
		}
	}
}
