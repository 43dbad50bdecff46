/*
 * Converts a configure command to and from a fixed 12-byte layout of three 32-bit values in
 * machine byte order: the recovery counter at offset 0, the BIOS flags at 4 and the recovery
 * environment flags at 8.
 */
using System;
using com.hp.dfm.blackjack.provider.hep.Common.Bios;

namespace ixvevo.Platform.CPR_WMI_Provider.Common.Bios
{
	public class ConfigureCprCommand
	{
		public uint OsRecoveryCounter = 0;
		public BiosConfigurationFlags BiosConfig = 0;
		public RecoveryEnvironmentConfigurationFlags RecoveryEnvironmentConfig = 0;

		/// <summary>
		/// Needs at least 12 bytes: a shorter array makes BitConverter throw, and any bytes after
		/// offset 11 are ignored.
		/// </summary>
		public static ConfigureCprCommand FromBytes(Byte[] commandBytes)
		{
			return new ConfigureCprCommand
			{
				OsRecoveryCounter = BitConverter.ToUInt32(commandBytes, 0),
				BiosConfig = (BiosConfigurationFlags)BitConverter.ToUInt32(commandBytes, 4),
				RecoveryEnvironmentConfig = (RecoveryEnvironmentConfigurationFlags)BitConverter.ToUInt32(commandBytes, 8)
			};
		}

		public byte[] GetBytes()
		{
			byte[] osRecoveryCounterBytes = BitConverter.GetBytes(OsRecoveryCounter);
			byte[] biosConfigBytes = BitConverter.GetBytes((uint)BiosConfig);
			byte[] recoveryEnvironmentConfigBytes = BitConverter.GetBytes((uint)RecoveryEnvironmentConfig);
			return ByteHelper.Combine(osRecoveryCounterBytes, biosConfigBytes, recoveryEnvironmentConfigBytes);
		}
	}
}
