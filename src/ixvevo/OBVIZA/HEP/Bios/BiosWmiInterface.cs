/*
 * Wraps the BIOS WMI bridge in root\WMI. The constructor probes for the hpqBIntM class, keeps one
 * of its instances and builds an hpqBDataIn class. ExecuteWmiMethod then builds an hpqBDataIn
 * request, invokes the hpqBIOSInt method sized for the expected reply and unpacks the result.
 * Success is reported twice: the int return is 0 only when the WMI call itself completed, and
 * returnCode carries the BIOS verdict. SupportedSystem records whether setup succeeded.
 */
using System;
using System.Runtime.InteropServices;
using System.Management;
using ixvevo.OBVIZA.HEP.Logger;

namespace ixvevo.OBVIZA.HEP.Bios
{

    public class BiosWmiInterface : IBiosWmiInterface
    {
        /// <summary>
        /// Both stay null unless InitMgmtClassObjects finds the system supported.
        /// </summary>
        ManagementClass m_mcBDataIn;
        ManagementObject m_moBIntM;

        public bool SupportedSystem { get; private set; }

        /// <summary>
        /// Four-byte signature written into the Sign field of every request.
        /// </summary>
        byte[] m_abySign = { (byte)'S', (byte)'E', (byte)'C', (byte)'U' };

        public BiosWmiInterface()
        {
            InitMgmtClassObjects();
        }

        /// <summary>
        /// Counts hpqBIntM instances in root\WMI; any ManagementException is logged and treated as
        /// unsupported.
        /// </summary>
        bool IsHpBiosWmiSupported()
        {
            HpLogger.Log.TraceIn();
            bool result = false;

            try
            {
                ManagementScope scope = new ManagementScope(@"\\.\root\WMI");
                ObjectQuery query = new ObjectQuery("SELECT * FROM hpqBIntM");
                ManagementObjectSearcher searcher = new ManagementObjectSearcher(scope, query);

                if (searcher.Get().Count > 0)
                {
                    result = true;
                }
            }
            catch (ManagementException e)
            {
                HpLogger.Log.Exception(e, "ManagementException Has occurred");
                result = false;
            }

            HpLogger.Log.TraceOut();
            return result;
        }

        /// <summary>
        /// Instantiates <para>hpqBDataIn</para> and <para>hpqBIntM</para> management classes.
        /// </summary>
        bool InitMgmtClassObjects()
        {
            SupportedSystem = IsHpBiosWmiSupported();

            try
            {
                if (SupportedSystem)
                {
                    ManagementPath pthBIntM = new ManagementPath();
                    pthBIntM.ClassName = "hpqBIntM";
                    pthBIntM.NamespacePath = @"root\wmi";
                    ManagementClass mcBIntM = new ManagementClass(pthBIntM);

                    // If several instances exist, the last one enumerated is kept; Get loads its
                    // properties before use.
                    foreach (ManagementObject moBIntM in mcBIntM.GetInstances())
                    {
                        m_moBIntM = moBIntM;
                        m_moBIntM.Get();
                    }

                    ManagementPath pthBDataIn = new ManagementPath();
                    pthBDataIn.ClassName = "hpqBDataIn";
                    pthBDataIn.NamespacePath = @"root\wmi";
                    m_mcBDataIn = new ManagementClass(pthBDataIn);
                }
                else
                {
                    HpLogger.Log.Error("This PC does not support running HEP");
                }
            }
            catch (ManagementException e)
            {
                HpLogger.Log.Error("ManagementException Has occurred = " + e.Message);
                SupportedSystem = false;
            }

            return SupportedSystem;
        }

        //
        // Executes the hpqBIOSInt## method with the parameters specified.
        //
        // Note: 1) SizeOut must match Enum values
        // Note: 2) returnCode should be checked for possitive results as well as this function return value
        // to ensure that all checks out.
        public int ExecuteWmiMethod(
            BiosCommands cmd,
            uint cmdType,
            uint sizeIn,
            SizeOut sizeOut,
            out BiosReturnCode returnCode,
            byte[] dataIn,
            out byte[] dataOut)
        {
            // Starts at 0 and changes only in the catch blocks, so 0 means the WMI invocation
            // itself went through.
            int retVal = 0;
            returnCode = BiosReturnCode.Success;

            dataOut = null;

            HpLogger.Log.TraceIn();

            try
            {
                // On an unsupported system m_mcBDataIn is null, so this line throws and the call
                // ends in the general catch with 53.
                ManagementObject moBData = m_mcBDataIn.CreateInstance();
                HpLogger.Log.Information(string.Format("ExecuteWmiMethod Command: {0} Type: {1}", cmd, cmdType));

                moBData["Sign"] = m_abySign;
                moBData["Command"] = (uint)cmd;
                moBData["CommandType"] = cmdType;
                moBData["Size"] = sizeIn;
                moBData["hpqBData"] = dataIn;

                // The method name carries the reply size: SIZE_128 gives hpqBIOSInt128 and SIZE_0
                // gives hpqBIOSInt0. sizeOut must therefore name a method the BIOS class defines.
                string szBIntInterfaceName = "hpqBIOSInt" + (uint)sizeOut;

                ManagementBaseObject inParams = m_moBIntM.GetMethodParameters(szBIntInterfaceName);
                inParams["InData"] = moBData;

                ManagementBaseObject outParams = m_moBIntM.InvokeMethod(szBIntInterfaceName, inParams, null);

                ManagementBaseObject moBData2 = (ManagementBaseObject)outParams["OutData"];

                // Make sure we got a valid enum. of type BiosReturnCode from the BIOS
                uint rawReturnCode = (uint)moBData2["rwReturnCode"];
                // An unknown code is only logged; the raw value is still cast and returned so
                // callers can see it.
                if (!Enum.IsDefined(typeof(BiosReturnCode), rawReturnCode))
                {
                    HpLogger.Log.Warning("BiosReturnCode enum not recognized: 0x" + rawReturnCode.ToString("X4"));
                }

                returnCode = (BiosReturnCode)rawReturnCode;

                if (returnCode == BiosReturnCode.Success)
                {
                    HpLogger.Log.Verbose(string.Format("Return code: {0} (0x{1})", returnCode, ((UInt32)returnCode).ToString("X4")));

                    if (sizeOut != SizeOut.SIZE_0)
                    {
                        // The reply buffer is copied so the caller's array is independent of the
                        // WMI object.
                        dataOut = (byte[])((byte[])moBData2["Data"]).Clone();

                        if (dataOut != null)
                        {
                            HpLogger.Log.Verbose("Data was successfuly retrieved from the BIOS. Size: " + dataOut.Length);
                        }
                        else
                        {
                            HpLogger.Log.Error("Expected data from BIOS but none received.");
                        }
                    }
                    else
                    {   //Method invoked OK and returns BIOS return code as Success
                        dataOut = null;
                    }
                }
                else
                {   //Method invoked OK but BIOS returns a failure return code
                    HpLogger.Log.Error(String.Format("WMI command failed. Command: {0} Type: {1} ReturnCode: {2} (0x{3})", cmd, cmdType, returnCode, ((UInt32)returnCode).ToString("X4")));
                    dataOut = null;
                }
            }
            catch (COMException ce)
            {
                // retVal becomes the COM HRESULT here, the WMI status code below, or 53 for any
                // other exception. returnCode is left at Success in all three cases, so callers
                // must check retVal first.
                retVal = ce.ErrorCode;

                HpLogger.Log.Error(String.Format("Error code = {0} Message = {1}", retVal, ce.Message));
            }
            catch (ManagementException e)
            {
                retVal = (int)e.ErrorCode;
                HpLogger.Log.Error(String.Format("Error code = {0} Message = {1}", retVal, e.Message));
            }
            catch (Exception e)
            {
                retVal = 53;
                HpLogger.Log.Error(String.Format("Error code = {0} Message = {1}", retVal, e.Message));
            }

            HpLogger.Log.TraceOut();
            return retVal;
        }
    }
}
