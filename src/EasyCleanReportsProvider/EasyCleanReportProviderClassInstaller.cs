/*
 * Lets installutil register the assembly's WMI provider classes, by inheriting the default
 * management installer.
 */
using System.ComponentModel;
using System.Management.Instrumentation;

namespace EasyCleanReportsProvider
{
    [RunInstaller(true)]
    public class EasyCleanReportProviderClassInstaller : DefaultManagementInstaller
    {
        public EasyCleanReportProviderClassInstaller()
        {
        }
    }
}
