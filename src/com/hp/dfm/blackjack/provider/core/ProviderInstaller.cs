/*
 * Lets installer tools register this assembly's management classes through the default management
 * installer.
 */
using System.ComponentModel;
using System.Management.Instrumentation;

namespace com.hp.dfm.blackjack.provider.core
{
    [RunInstaller(true)]
    public class ProviderInstaller : DefaultManagementInstaller
    {
    }
}
