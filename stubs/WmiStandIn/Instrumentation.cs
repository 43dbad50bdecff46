// Stand-in for the Windows WMI service: the System.Management.Instrumentation attributes that
// mark a provider class for WMI. The host example (examples/WmiHost) reads them by reflection.
using System;
using System.Configuration.Install;

namespace System.Management.Instrumentation
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ManagementEntityAttribute : Attribute
    {
        public string Name { get; set; }
        public bool Singleton { get; set; }
    }

    [AttributeUsage(AttributeTargets.All, AllowMultiple = true)]
    public sealed class ManagementQualifierAttribute : Attribute
    {
        public ManagementQualifierAttribute(string name) { Name = name; }
        public string Name { get; private set; }
        public object Value { get; set; }
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class ManagementKeyAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class ManagementProbeAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public sealed class ManagementConfigurationAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Constructor)]
    public sealed class ManagementBindAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ManagementEnumeratorAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Method)]
    public sealed class ManagementTaskAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.Property | AttributeTargets.Method)]
    public sealed class ManagementNameAttribute : Attribute
    {
        public ManagementNameAttribute(string name) { Name = name; }
        public string Name { get; private set; }
    }

    /// <summary>Thrown by a provider's bind method when no instance has the given key.</summary>
    public class InstanceNotFoundException : Exception
    {
        public InstanceNotFoundException() { }
        public InstanceNotFoundException(string message) : base(message) { }
    }

    /// <summary>Windows registers the provider's schema here; the stand-in has none to register.</summary>
    public class DefaultManagementInstaller : Installer { }
}
