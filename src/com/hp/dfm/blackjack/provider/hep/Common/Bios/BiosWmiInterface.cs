/*
 * Sends command buffers through the hpqBIntM WMI class in root\wmi and hands back the firmware's
 * result code and reply bytes. The constructor checks that an hpqBIntM instance exists, then
 * caches it together with the hpqBDataIn class. Each ExecuteWmiMethod call uses both cached
 * handles. The call fills a new hpqBDataIn instance with the signature, command, type, size and
 * payload. It invokes a method whose name depends on the expected reply size, then reads
 * rwReturnCode and Data from the OutData object. Transport failures are reported through the int
 * return value, and firmware failures through returnCode.
 */
using System;
using System.Linq;
using System.Management;
using com.hp.dfm.blackjack.provider.hep.Common.Logs;
using ixvevo.OBVIZA.HEP.Bios;

namespace com.hp.dfm.blackjack.provider.hep.Common.Bios
{
    public class BiosWmiInterface : IBiosWmiInterface
    {
        private ManagementClass m_mcBDataIn;
        private ManagementObject m_moBIntM;
        /// <summary>
        /// Four-byte signature written into the Sign field of every request.
        /// </summary>
        private byte[] m_abySign = new byte[4] { 0x53, 0x45, 0x43, 0x55 };

        public BiosWmiInterface()
        {
            InitMgmtClassObjects();
        }

        public bool SupportedSystem { get; private set; }

        /// <summary>
        /// Reports support when root\WMI returns at least one hpqBIntM instance. A
        /// ManagementException is logged and counts as unsupported; other exceptions pass to the
        /// caller.
        /// </summary>
        private bool IsHpBiosWmiSupported()
        {
            HpLogger.Log.TraceIn();

            bool bSupportedSystem = false;

            try
            {
                ManagementScope oMs = new ManagementScope(@"\\.\root\WMI");
                ObjectQuery oQuery = new ObjectQuery("SELECT * FROM hpqBIntM");
                ManagementObjectSearcher oSearcher = new ManagementObjectSearcher(oMs, oQuery);
                if (oSearcher.Get().Count > 0)
                {
                    bSupportedSystem = true;
                }
            }
            catch (ManagementException err)
            {
                HpLogger.Log.Exception(err, "ManagementException Has occurred");
                bSupportedSystem = false;
            }

            HpLogger.Log.TraceOut();

            return bSupportedSystem;
        }

        /// <summary>
        /// Runs once from the constructor and fills the two cached WMI handles that
        /// ExecuteWmiMethod uses. When support is missing or a ManagementException occurs,
        /// SupportedSystem ends false and m_mcBDataIn stays null.
        /// </summary>
        private bool InitMgmtClassObjects()
        {
            //Are we on a system that supports this method?
            SupportedSystem = IsHpBiosWmiSupported();
            //If so, proceed to instantiate the objects we need to make the calls
            try
            {
                if (SupportedSystem)
                {
                    ManagementPath oPath = new ManagementPath();
                    oPath.ClassName = "hpqBIntM";
                    oPath.NamespacePath = @"root\wmi";

                    ManagementClass oMc = new ManagementClass(oPath);
                    foreach (ManagementObject oInst in oMc.GetInstances())
                    {
                        // If several instances exist, the last one enumerated is kept; Get loads
                        // its properties before use.
                        m_moBIntM = oInst;
                        m_moBIntM.Get();
                    }

                    ManagementPath oPath2 = new ManagementPath();
                    oPath2.ClassName = "hpqBDataIn";
                    oPath2.NamespacePath = @"root\wmi";
                    m_mcBDataIn = new ManagementClass(oPath2);
                }
                else
                {
                    HpLogger.Log.Error("This PC does not support running HEP");
                }
            }
            catch (ManagementException err)
            {
                HpLogger.Log.Error("ManagementException Has occurred = " + err.Message);
                SupportedSystem = false;
            }
            return SupportedSystem;
        }

        /// <summary>
        /// Returns 0 when the WMI call itself succeeded. In that case the firmware result is in
        /// returnCode. Otherwise it returns a COM or WMI error code, or 0x35 for any other
        /// exception. dataOut is set only on Success when sizeOut is not SIZE_0.
        /// </summary>
        public int ExecuteWmiMethod(BiosCommands cmd, uint cmdType, uint sizeIn, SizeOut sizeOut, out BiosReturnCode returnCode, byte[] dataIn, out byte[] dataOut)
        {
            // retVal stays 0 unless a catch below runs. returnCode starts as Success and is
            // replaced once OutData has been read.
            int retVal = 0;
            returnCode = BiosReturnCode.Success;
            dataOut = null;

            HpLogger.Log.TraceIn();

            try
            {
                // On an unsupported system m_mcBDataIn is null, so this throws and the general
                // catch returns 0x35.
                ManagementObject moInDataObject = m_mcBDataIn.CreateInstance();
                HpLogger.Log.Information($"ExecuteWmiMethod Command: {cmd} Type: {cmdType}");

                moInDataObject["Sign"]        = m_abySign;
                moInDataObject["Command"]     = (uint)cmd;
                moInDataObject["CommandType"] = cmdType;
                moInDataObject["Size"]        = sizeIn;  //dataIn (bytearray) - make sure actual length reflects accurately here
                moInDataObject["hpqBData"]    = dataIn;

                // The method name ends with the numeric value of sizeOut, so a SizeOut member
                // whose value is 128 invokes hpqBIOSInt128.
                string biosCallName = "hpqBIOSInt" + ((uint)sizeOut).ToString();
                ManagementBaseObject oMBO = m_moBIntM.GetMethodParameters(biosCallName);
                oMBO["InData"] = moInDataObject;

                ManagementBaseObject oOutData = (ManagementBaseObject)m_moBIntM.InvokeMethod(biosCallName, oMBO, null)["OutData"];

                // first, get the return code.  If it is not get, we don't care about the data, so stop there.
                var returnCodeAsUInt = (uint)oOutData["rwReturnCode"];

                // Unknown codes are only logged. They are still cast and returned in returnCode,
                // and they take the failure branch below because they differ from Success.
                if (!Enum.IsDefined(typeof(BiosReturnCode), returnCodeAsUInt))
                {
                    HpLogger.Log.Warning("BiosReturnCode enum not recognized: 0x" + returnCodeAsUInt.ToString("X4"));
                }

                returnCode = (BiosReturnCode)returnCodeAsUInt;

                if (returnCode == BiosReturnCode.Success)
                {
                    HpLogger.Log.Verbose($"Return code: {returnCode} (0x{((uint)returnCode).ToString("X4")})");

                    if (sizeOut != SizeOut.SIZE_0) // i.e. we're expecting data
                    {
                        // Clone gives the caller an array that does not share storage with the WMI
                        // result object.
                        dataOut = (byte[]) ((byte[])oOutData["Data"]).Clone();
                        if (dataOut != null)
                        {
                            HpLogger.Log.Verbose($"Data was successfuly retrieved from the BIOS. Size: {dataOut.Length}");
                        }
                        else
                        {
                            HpLogger.Log.Error("Expected data from BIOS but none received.");
                        }
                    }
                }
                else
                {
                    HpLogger.Log.Error($"WMI command failed. Command: {cmd} Type: {cmdType} ReturnCode: {returnCode} (0x{((uint)returnCode).ToString("X4")})");
                }
            }
            catch (System.Runtime.InteropServices.COMException cErr)
            {
                // ErrorCode is the COM HRESULT; failure HRESULTs have the high bit set, so retVal
                // is negative here.
                retVal = cErr.ErrorCode;
                HpLogger.Log.Error($"Error code = {retVal} Message = {cErr.Message}");
            }
            catch (ManagementException err)
            {
                // The ManagementStatus value is cast to int, so a failed status also gives a
                // nonzero result.
                retVal = (int)(err.ErrorCode);
                HpLogger.Log.Error($"Error code = {retVal} Message = {err.Message}");
            }
            catch (Exception err)
            {
                retVal = 0x35;
                HpLogger.Log.Error($"Error code = {retVal} Message = {err.Message}");
            }

            HpLogger.Log.TraceOut();

            return retVal;
        }
    }
}
