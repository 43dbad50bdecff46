/*
 * Converts a schedule command to and from eight bytes: a 32-bit counter in machine byte order,
 * then one byte each for the day mask, hour, minute and window size.
 */
using System;
using com.hp.dfm.blackjack.provider.hep.Common.Bios;

namespace ixvevo.Platform.CPR_WMI_Provider.Common.Bios
{
	public class ScheduleCprCommand
	{
		public uint OsRecoveryCounter = 0;
		public CprScheduledDays ScheduledDays = 0;
		public byte ScheduledHour = 0;
		public byte ScheduledMinute = 0;
		public byte ScheduledWindowSize = 0;

		/// <summary>
		/// Needs at least eight bytes: a shorter array throws and any extra bytes are ignored. Hour
		/// and minute are copied with no range check.
		/// </summary>
		public static ScheduleCprCommand FromBytes(Byte[] commandBytes)
		{
			return new ScheduleCprCommand
			{
				OsRecoveryCounter = BitConverter.ToUInt32(commandBytes, 0),
				ScheduledDays = (CprScheduledDays)commandBytes[4],
				ScheduledHour = commandBytes[5],
				ScheduledMinute = commandBytes[6],
				ScheduledWindowSize = commandBytes[7]
			};
		}

		public byte[] GetBytes()
		{
			byte[] osRecoveryCounterBytes = BitConverter.GetBytes(OsRecoveryCounter);
			byte[] scheduledDaysBytes = new byte[1] { (byte)ScheduledDays };
			byte[] scheduledHourBytes = new byte[1] { ScheduledHour };
			byte[] scheduledMinuteBytes = new byte[1] { ScheduledMinute };
			byte[] scheduledWindowSizeBytes = new byte[1] { ScheduledWindowSize };
			return ByteHelper.Combine(osRecoveryCounterBytes, scheduledDaysBytes,
					   scheduledHourBytes, scheduledMinuteBytes, scheduledWindowSizeBytes);
		}
	}
}
