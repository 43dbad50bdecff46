/*
 * Converts an OS image provisioning command to and from bytes: a 32-bit counter, a 16-bit info
 * version, a 256-byte modulus, an ASCII username and an ASCII password each led by a one-byte
 * length, and an ASCII URI with no length prefix that runs to the end of the buffer. FromBytes
 * reads the first three parts at fixed offsets and the rest at offsets derived from the lengths it
 * decodes.
 */
using System;
using ixvevo.Platform.CPR_WMI_Provider.Common.Logs;
using com.hp.dfm.blackjack.provider.hep.Common.Bios;

namespace ixvevo.Platform.CPR_WMI_Provider.Common.Bios
{
	public class ProvisionCprOsImageCommand
	{
		public uint OsRecoveryCounter = 0;
		public ushort InfoVersion = 0;
		/// <summary>
		/// Preallocated at 256 bytes because FromBytes copies straight into it and GetBytes writes
		/// it whole; an array of another length would shift every later offset.
		/// </summary>
		public byte[] Modulus = new byte[256];
		public byte UsernameByteSize = 0;
		public string Username;
		public byte PasswordByteSize = 0;
		public string Password;
		public string Uri;

		/// <summary>
		/// If any step throws, the exception is logged and the partly filled command is returned.
		/// </summary>
		public static ProvisionCprOsImageCommand FromBytes(byte[] commandBytes)
		{
			HpLogger.Log.TraceIn();
			ProvisionCprOsImageCommand provisionCommand = new ProvisionCprOsImageCommand();
			try
			{
				HpLogger.Log.Verbose("command byte size: " + commandBytes.Length);

				// 4 bytes
				byte[] osRecoveryCounterBytes = new byte[4];
				Array.Copy(commandBytes, 0, osRecoveryCounterBytes, 0, osRecoveryCounterBytes.Length);
				provisionCommand.OsRecoveryCounter = BitConverter.ToUInt32(osRecoveryCounterBytes, 0);
				HpLogger.Log.Verbose("osRecoveryCounter: " + provisionCommand.OsRecoveryCounter);

				// 2 bytes
				byte[] infoVersionBytes = new byte[2];
				Array.Copy(commandBytes, 4, infoVersionBytes, 0, infoVersionBytes.Length);
				provisionCommand.InfoVersion = BitConverter.ToUInt16(infoVersionBytes, 0);
				HpLogger.Log.Verbose("infoVersion: " + provisionCommand.InfoVersion);

				// 256 bytes
				Array.Copy(commandBytes, 6, provisionCommand.Modulus, 0, provisionCommand.Modulus.Length);
				// The fixed header ends at 4+2+256 = 262, so the username length byte sits at 262
				// and the username starts at 263.
				HpLogger.Log.Verbose("modulus size: " + provisionCommand.Modulus.Length);

				// 1 byte
				provisionCommand.UsernameByteSize = commandBytes[262];
				HpLogger.Log.Verbose("username byte size: " + provisionCommand.UsernameByteSize);

				// X bytes
				byte[] usernameBytes = new byte[provisionCommand.UsernameByteSize];
				Array.Copy(commandBytes, 263, usernameBytes, 0, usernameBytes.Length);
				provisionCommand.Username = System.Text.Encoding.ASCII.GetString(usernameBytes);

				// 1 byte
				provisionCommand.PasswordByteSize = commandBytes[263 + provisionCommand.UsernameByteSize];
				HpLogger.Log.Verbose("password byte size: " + provisionCommand.PasswordByteSize);

				// X bytes
				byte[] passwordBytes = new byte[provisionCommand.PasswordByteSize];
				Array.Copy(commandBytes, 264 + provisionCommand.UsernameByteSize, passwordBytes, 0, passwordBytes.Length);
				provisionCommand.Password = System.Text.Encoding.ASCII.GetString(passwordBytes);

				// remaining bytes
				int uriIndex = 264 + provisionCommand.UsernameByteSize + provisionCommand.PasswordByteSize;
				// Everything after the password is the URI: length minus uriIndex bytes. Example:
				// a 300-byte buffer with a 10-byte username and an 8-byte password gives uriIndex
				// 282 and an 18-byte URI. A buffer that ends before uriIndex gives a negative
				// size, and the allocation throws.
				int uriByteSize = commandBytes.Length - 1 - uriIndex + 1;
				byte[] uriBytes = new byte[uriByteSize];
				Array.Copy(commandBytes, uriIndex, uriBytes, 0, uriByteSize);
				provisionCommand.Uri = System.Text.Encoding.ASCII.GetString(uriBytes);
				HpLogger.Log.Verbose("uri: " + provisionCommand.Uri);
			}
			catch (Exception ex)
			{
				HpLogger.Log.Exception(ex, "HEP Exception");
			}
			return provisionCommand;
		}

		/// <summary>
		/// The URI has no length prefix, so it has to stay the last part; Convert.ToByte throws if
		/// the username or password encodes to more than 255 bytes.
		/// </summary>
		public byte[] GetBytes()
		{
			byte[] osRecoveryCounterBytes = BitConverter.GetBytes(OsRecoveryCounter);
			byte[] infoVersionBytes = BitConverter.GetBytes(InfoVersion);
			byte[] usernameBytesValue = System.Text.Encoding.ASCII.GetBytes(Username);
			byte[] usernameBytesLengthValue = new byte[1] { System.Convert.ToByte(usernameBytesValue.Length) };
			byte[] passwordBytesValue = System.Text.Encoding.ASCII.GetBytes(Password);
			byte[] passwordBytesLengthValue = new byte[1] { System.Convert.ToByte(passwordBytesValue.Length) };
			byte[] uriBytesValue = System.Text.Encoding.ASCII.GetBytes(Uri);

			return ByteHelper.Combine(
					 osRecoveryCounterBytes,
					 infoVersionBytes,
					 Modulus,
					 usernameBytesLengthValue,
					 usernameBytesValue,
					 passwordBytesLengthValue,
					 passwordBytesValue,
					 uriBytesValue);
		}
	}
}
