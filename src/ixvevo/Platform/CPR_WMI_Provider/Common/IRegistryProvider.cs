/*
 * Disposable registry value access in two parts: a read side, where each typed Get takes a default
 * value, and a write side that adds typed setters and deletion of values and subkeys.
 */
using System;
using Microsoft.Win32;

namespace ixvevo.Platform.CPR_WMI_Provider.Common
{
	public interface IRegistryReader : IDisposable
	{
		bool Get(string name, bool defaultValue);
		uint Get(string name, uint defaultValue);
		string Get(string name, string defaultValue);
		byte[] Get(string name, byte[] defaultValue);
	}

	public interface IRegistryWriter : IRegistryReader
	{
		bool Set(string name, bool value);
		bool Set(string name, uint value);
		bool Set(string name, string value);
		bool Set(string name, byte[] value);
		void DeleteSubKey(string keyName);
		void DeleteValue(string name);
	}
}
