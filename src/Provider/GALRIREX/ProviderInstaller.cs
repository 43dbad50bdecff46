/*
 * Registers the assembly's WMI providers at install time; committing defers entirely to the
 * default management installer.
 */
using System.Collections;
using System.ComponentModel;
using System.Management.Instrumentation;
namespace Provider.GALRIREX
{
    [RunInstaller(true)]
    public class ProviderInstaller : DefaultManagementInstaller
    {
        protected override void OnCommitting(IDictionary savedState)
        {
            base.OnCommitting(savedState);
        }
    }
}
