/*
 * Converts a failover OS image provisioning command to and from a packed layout: a 32-bit counter,
 * a 16-bit info version, a failover index byte, an ASCII username and an ASCII password each led
 * by a one-byte length, and an ASCII URI led by a two-byte length. FromBytes walks the buffer with
 * offsets that move forward by each decoded length. GetBytes builds the same sequence of parts
 * from the fields. Numbers use BitConverter's machine byte order.
 */
using System;
using ixvevo.Platform.CPR_WMI_Provider.Common.Logs;
using com.hp.dfm.blackjack.provider.hep.Common.Bios;

namespace ixvevo.Platform.CPR_WMI_Provider.Common.Bios
{
	public class ProvisionCprOsFailoverImageCommand
	{
		public uint OsRecoveryCounter = 0;						// 4 bytes
		public ushort InfoVersion = 0;							// 2 bytes
		public byte IndexFailover = 0;								// 1 byte
		public byte UsernameByteSize = 0;						// 1 byte
		public string Username;									// usernameByteSize bytes
		public byte PasswordByteSize = 0;						// 1 bytes
		public string Password;									// passwordByteSize bytes
		/// <summary>
		/// FromBytes fills this from two bytes, so it is at most 65535; GetBytes does not read it
		/// and derives the URI prefix from Uri instead.
		/// </summary>
		public uint UriByteSize = 0;							// 2 bytes
		public string Uri;										// uriByteSize bytes

		/// <summary>
		/// Example: with a 3-byte username and a 5-byte password, the password length byte is at
		/// 8+3=11, the password at 12 to 16, the URI length at 17 to 18 and the URI from 19. If the
		/// buffer is too short for any step, Array.Copy or the indexer throws; the exception is
		/// logged and the partly filled command is returned, so the fields not yet read keep their
		/// defaults (null strings, zero sizes).
		/// </summary>
		public static ProvisionCprOsFailoverImageCommand FromBytes(byte[] commandBytes)
		{
			HpLogger.Log.TraceIn();
			ProvisionCprOsFailoverImageCommand provisionCommand = new ProvisionCprOsFailoverImageCommand();
			try
			{
				HpLogger.Log.Verbose("Failover os command byte size: " + commandBytes.Length);
				
				// 4 bytes
				byte[] osRecoveryCounterBytes = new byte[4];
				Array.Copy(commandBytes, 0, osRecoveryCounterBytes, 0, osRecoveryCounterBytes.Length);
				provisionCommand.OsRecoveryCounter = BitConverter.ToUInt32(osRecoveryCounterBytes, 0);
				HpLogger.Log.Verbose("Failover osRecoveryCounter: " + provisionCommand.OsRecoveryCounter);

				//2 byte
				byte[] infoVersionBytes = new byte[2];
				Array.Copy(commandBytes, 4, infoVersionBytes, 0, infoVersionBytes.Length);
				provisionCommand.InfoVersion = BitConverter.ToUInt16(infoVersionBytes, 0);
				HpLogger.Log.Verbose("Failover infoVersion: " + provisionCommand.InfoVersion);

				// index of failover server
				provisionCommand.IndexFailover = commandBytes[6];
				HpLogger.Log.Verbose("Failover index: " + provisionCommand.IndexFailover);

				// username byte
				provisionCommand.UsernameByteSize = commandBytes[7];
				HpLogger.Log.Verbose("Failover username byte size: " + provisionCommand.UsernameByteSize);

				// X bytes
				byte[] usernameBytes = new byte[provisionCommand.UsernameByteSize];
				Array.Copy(commandBytes, 8, usernameBytes, 0, usernameBytes.Length);
				provisionCommand.Username = System.Text.Encoding.ASCII.GetString(usernameBytes);

				// password byte
				provisionCommand.PasswordByteSize = commandBytes[8 + provisionCommand.UsernameByteSize];
				HpLogger.Log.Verbose("Failover password byte size: " + provisionCommand.PasswordByteSize);

				// X bytes
				byte[] passwordBytes = new byte[provisionCommand.PasswordByteSize];
				Array.Copy(commandBytes, 9 + provisionCommand.UsernameByteSize, passwordBytes, 0, passwordBytes.Length);
				provisionCommand.Password = System.Text.Encoding.ASCII.GetString(passwordBytes);

				// 2 bytes
				byte[] uriByteSizeBytes = new byte[2];
				// The offset of the URI length is 4+2+1+1+1 = 9 fixed bytes plus both string
				// lengths.
				int uriByteSizeIndex = 9 + provisionCommand.UsernameByteSize + provisionCommand.PasswordByteSize;
				Array.Copy(commandBytes, uriByteSizeIndex, uriByteSizeBytes, 0, uriByteSizeBytes.Length);
				provisionCommand.UriByteSize = BitConverter.ToUInt16(uriByteSizeBytes, 0);
				HpLogger.Log.Verbose("Failover Uri Byte Size: " + provisionCommand.UriByteSize);

				//X bytes
				byte[] uriBytes = new byte[provisionCommand.UriByteSize];
				Array.Copy(commandBytes, uriByteSizeIndex+2, uriBytes, 0, provisionCommand.UriByteSize);
				provisionCommand.Uri = System.Text.Encoding.ASCII.GetString(uriBytes);
				HpLogger.Log.Verbose("Failover uri: " + provisionCommand.Uri);
			}
			catch (Exception ex)
			{
				HpLogger.Log.Exception(ex, "HEP Exception");
			}
			return provisionCommand;
		}

		/// <summary>
		/// Each length prefix here is recomputed from the current strings; Convert.ToByte throws if
		/// the username or password encodes to more than 255 bytes, and a null string makes the
		/// ASCII encoding throw.
		/// </summary>
		public byte[] GetBytes()
		{
			byte[] osRecoveryCounterBytes = BitConverter.GetBytes(OsRecoveryCounter);
			byte[] infoVersionBytes = BitConverter.GetBytes(InfoVersion);
			byte[] indexFailoverBytes = new byte[1] { IndexFailover };
			byte[] usernameBytesValue = System.Text.Encoding.ASCII.GetBytes(Username);
			byte[] usernameBytesLengthValue = new byte[1] { System.Convert.ToByte(usernameBytesValue.Length) };
			byte[] passwordBytesValue = System.Text.Encoding.ASCII.GetBytes(Password);
			byte[] passwordBytesLengthValue = new byte[1] { System.Convert.ToByte(passwordBytesValue.Length) };
			// ASCII encoding gives one byte per character, so Uri.Length equals the encoded byte
			// count; the ushort cast keeps only its low 16 bits.
			byte[] uriByteSizeBytes = BitConverter.GetBytes((ushort)Uri.Length);
			byte[] uriBytesValue = System.Text.Encoding.ASCII.GetBytes(Uri);

			return ByteHelper.Combine(
					 osRecoveryCounterBytes,
					 infoVersionBytes,
					 indexFailoverBytes,
					 usernameBytesLengthValue,
					 usernameBytesValue,
					 passwordBytesLengthValue,
					 passwordBytesValue,
					 uriByteSizeBytes,
					 uriBytesValue);
		}
	}
}
