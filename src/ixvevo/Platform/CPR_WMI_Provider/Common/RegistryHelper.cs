using System;
using Microsoft.Win32;

namespace ixvevo.Platform.CPR_WMI_Provider.Common
{
    /// <summary>
    /// Opens registry keys for AppSettings. The Read forms open an existing key for reading and throw
    /// when it is missing; the other forms create the key when needed.
    /// </summary>
    public static class RegistryHelper
    {
        public static IRegistryWriter LocalMachine(string subKey)
        {
            return new RegistryProvider(Registry.LocalMachine.CreateSubKey(subKey));
        }

        public static IRegistryReader LocalMachineRead(string subKey)
        {
            return Open(Registry.LocalMachine, subKey);
        }

        public static IRegistryWriter CurrentUser(string subKey)
        {
            return new RegistryProvider(Registry.CurrentUser.CreateSubKey(subKey));
        }

        public static IRegistryReader CurrentUserRead(string subKey)
        {
            return Open(Registry.CurrentUser, subKey);
        }

        private static IRegistryReader Open(RegistryKey root, string subKey)
        {
            RegistryKey key = root.OpenSubKey(subKey);
            if (key == null)
            {
                throw new ArgumentException("Registry key not found: " + root.Name + "\\" + subKey);
            }
            return new RegistryProvider(key);
        }
    }

    /// <summary>
    /// Reads and writes the values of one open key. bool and uint are kept as DWORDs, string as a
    /// string value and byte[] as a binary value. Get returns the default when the value is absent or
    /// of another type; Set with null removes the value; disposing closes the key.
    /// </summary>
    internal class RegistryProvider : IRegistryWriter
    {
        private readonly RegistryKey _key;

        public RegistryProvider(RegistryKey key)
        {
            _key = key;
        }

        public bool Get(string name, bool defaultValue)
        {
            object value = _key.GetValue(name);
            return value is int ? (int)value != 0 : defaultValue;
        }

        public uint Get(string name, uint defaultValue)
        {
            object value = _key.GetValue(name);
            return value is int ? unchecked((uint)(int)value) : defaultValue;
        }

        public string Get(string name, string defaultValue)
        {
            return _key.GetValue(name) as string ?? defaultValue;
        }

        public byte[] Get(string name, byte[] defaultValue)
        {
            return _key.GetValue(name) as byte[] ?? defaultValue;
        }

        public bool Set(string name, bool value)
        {
            return Write(name, value ? 1 : 0, RegistryValueKind.DWord);
        }

        public bool Set(string name, uint value)
        {
            return Write(name, unchecked((int)value), RegistryValueKind.DWord);
        }

        public bool Set(string name, string value)
        {
            return Write(name, value, RegistryValueKind.String);
        }

        public bool Set(string name, byte[] value)
        {
            return Write(name, value, RegistryValueKind.Binary);
        }

        public void DeleteSubKey(string keyName)
        {
            _key.DeleteSubKeyTree(keyName, false);
        }

        public void DeleteValue(string name)
        {
            _key.DeleteValue(name, false);
        }

        public void Dispose()
        {
            _key.Close();
        }

        private bool Write(string name, object value, RegistryValueKind kind)
        {
            if (value == null)
            {
                DeleteValue(name);
                return false;
            }
            try
            {
                _key.SetValue(name, value, kind);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
