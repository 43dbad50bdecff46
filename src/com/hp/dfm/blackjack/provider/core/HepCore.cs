/*
 * Wraps the P21 firmware management interface as a process-wide singleton that caches the last
 * state snapshot read from it. The getters for provisioning state, capabilities and counter
 * re-read the state first, while the version getter reports whatever snapshot is cached. The
 * command methods decode base64 parameters, pass the raw bytes to the firmware calls and return
 * the firmware's code unchanged.
 */
using ixvevo.OBVIZA.HEP.Bios;
using ixvevo.OBVIZA.HEP.WmiBios;
using System;
using System.Management.Instrumentation;
using System.Management;
using System.Timers;
using com.hp.siam.models;

namespace com.hp.dfm.blackjack.provider.core
{
    public class HepCore
    {
        /// <summary>
        /// Created during type initialization, when the private constructor opens the interface and
        /// takes the first snapshot; an exception there makes every later use of Instance fail.
        /// </summary>
        public static readonly HepCore  Instance = new HepCore(); 

        /// <summary>
        /// Static, so they are shared by everything that uses Instance; every getter that calls
        /// GetP21State overwrites state.
        /// </summary>
        static P21State state;
        static P21WmiBios p21;

        HepCore()
        {
            com.hp.siam.State.logger.verbose("Ready for P21WmiBios");
            p21 = new P21WmiBios(null);
            com.hp.siam.State.logger.verbose("Ready for GetP21State");
            p21.GetP21State(out state);
        }

        public Int32 P21Provisioned
        {
            get
            {
                p21.GetP21State(out state);
                com.hp.siam.State.logger.verbose("state: " + state.ProvisionState.ToString());
                return (Int32)state.ProvisionState;
            }
        }

        public string P21Version
        {
            get
            {
                // There is no refresh here: the version comes from the snapshot taken by the
                // constructor or the last refreshing getter, e.g. major 1 and minor 2 give "1.2".
                return state.MajorVersion + "." + state.MinorVersion;
            }
        }

        public string P21Features
        {
            get
            {
                p21.GetP21State(out state);

                for (int i = 0; i < 4; i++)
                    com.hp.siam.State.logger.verbose("Byte " + i + "=" + state.Capabilities[i]);

                // Bit 0 of the first capability byte sets hep and bit 1 sets cpr; a byte of 3
                // gives "hep:true,cpr:true" and a byte of 2 gives "hep:false,cpr:true".
                int hep = (( state.Capabilities[0] & 1));
                int cpr = ((state.Capabilities[0] & 2));

                String res = "";

                res = "hep:" + ((hep == 1) ? "true" : "false");
                res = res + ",";
                res = res + "cpr:" + ((cpr == 2) ? "true" : "false");

                return res;
            }
        }

        public Int32 P21Counter
        {
            get
            {
                p21.GetP21State(out state);
                // Reads the first four counter bytes as a signed 32-bit integer in the machine's
                // byte order; on little-endian Windows the bytes 05 00 00 00 give 5.
                return BitConverter.ToInt32(state.Counter, 0);
            }
        }

        /// <summary>
        /// Expects parameters 0 to 2 as base64 pKEK, sKEK and new public key, plus an optional
        /// base64 old public key at index 3; when index 3 is absent, null is passed as the old key.
        /// Invalid base64 throws FormatException from Convert before any firmware call.
        /// </summary>
        public BiosReturnCode InitP21( SiamExecParameters parms )
        {
            com.hp.siam.State.logger.information("Provision P21 KEK");

            BiosReturnCode  biosReturnCode  = BiosReturnCode.Success;
            byte[]          pKEK            = Convert.FromBase64String( parms[0].Value );
            byte[]          sKEK            = Convert.FromBase64String( parms[1].Value );
            byte[]          newPublicKey    = Convert.FromBase64String( parms[2].Value );

            byte[]          oldPublicKey    =   null;

            if ( parms.Count > 3 )
            {
                oldPublicKey                = Convert.FromBase64String( parms[3].Value );
            }

            com.hp.siam.State.logger.information("WMI - Provisioning P21 KEK" );
            biosReturnCode = p21.ProvisionP21Kek(oldPublicKey, pKEK);
            com.hp.siam.State.logger.information(string.Format("WMI - Provisioning P21 KEK - Return code: {0}", biosReturnCode));

            // The public key update runs only after the KEK step returns 0, so a failed first step
            // returns its own code and the second step is never attempted.
            if ( biosReturnCode == BiosReturnCode.Success )
            {
                //also update the CPR in bios
                com.hp.siam.State.logger.verbose("WMI - Update P21Sign Public Key");
                biosReturnCode  = p21.UpdateP21SignPublicKey(sKEK, newPublicKey);
                com.hp.siam.State.logger.verbose(string.Format("WMI - Update P21Sign Public Key - Return code: {0}", biosReturnCode));
            }

            return biosReturnCode;
        }

        /// <summary>
        /// Expects the new public key at index 0 and the old one at index 1, both base64.
        /// </summary>
        public BiosReturnCode UpdateP21Provision( SiamExecParameters parms )
        {
            com.hp.siam.State.logger.verbose("Update P21 Provision");

            BiosReturnCode  biosReturnCode      = BiosReturnCode.Success;
            byte[]          newPublicKey        = Convert.FromBase64String( parms[0].Value );
            byte[]          oldPublicKey        = Convert.FromBase64String( parms[1].Value );

            // Update CPR in bios
            com.hp.siam.State.logger.verbose("WMI - Update P21Sign Public Key");
            biosReturnCode  = p21.UpdateP21SignPublicKey(newPublicKey, oldPublicKey);
            com.hp.siam.State.logger.verbose(string.Format("WMI - Update P21Sign Public Key - Return code: {0}", biosReturnCode));

            return biosReturnCode;
        }

        public BiosReturnCode DeProvisionP21( SiamExecParameters parms )
        {
            com.hp.siam.State.logger.verbose("DeProvision P21");

            // Uses the same firmware call and parameter layout as UpdateP21Provision; only the log
            // line differs.
            return UpdateP21Provision( parms );
        }

    }
}
