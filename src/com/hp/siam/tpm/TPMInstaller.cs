/*
 * Installs the assembly's management instrumentation through the default installer, wrapping its
 * commit step with entry and exit trace logging.
 */
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration.Install;
using System.Management;
using System.Management.Instrumentation;

namespace com.hp.siam.tpm
{
    [RunInstaller(true)]
    public class TPMInstaller : DefaultManagementInstaller
    {
        /// <summary>
        /// On commit
        /// </summary>
        /// <param name="savedState">saved State</param>
        protected override void OnCommitting(IDictionary savedState)
        {
            State.logger.tracein();

            // The default commit work runs between the two trace calls, so if it throws, the
            // trace-out entry is never written.
            base.OnCommitting(savedState);

            State.logger.traceout();
        }
    }
}
