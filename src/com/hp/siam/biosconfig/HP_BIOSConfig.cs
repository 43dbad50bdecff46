/*
 * Exposes BIOS configuration as a singleton WMI provider whose get, put and exec tasks each take
 * an XML request document, decode it into directives, evaluate every directive against the BIOS
 * through a BiosWmiAdapter, and serialize the per-item results back to XML. Setting names and
 * values are translated between alias form and native form using the embedded alias definitions.
 * For the four list-valued settings, get records each alias-to-native pair in a static dictionary
 * that put later reads to turn an alias list back into a native list. A put of such a list can
 * therefore resolve only entries that an earlier get in the same process has recorded. Reset
 * issues put-style writes of reset settings, and FromNativeProperty maps a native setting name to
 * its English label.
 */
using com.hp.dfm.bioswmi;
using com.hp.siam.core;
using com.hp.siam.models;
using IXVEVO.Manageability.BiosAlias;
using IXVEVO.Logging.Serilog;
using Serilog;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Management.Instrumentation;
using System.Reflection;
using System.ComponentModel;
using System.IO;

namespace com.hp.siam.biosconfig
{
    /// <summary>
    /// Registered as a singleton WMI class, so clients bind to one instance without key properties,
    /// and the static tasks below are invoked as methods of that class.
    /// </summary>
    [ManagementEntity(Name = "HP_BIOSConfig", Singleton = true)]
    [ManagementQualifier("Description", Value = "IXVEVO BIOS Configuration")]
    public class HP_BIOSConfig : SW_ManagedServiceBase, contracts.IzGenericSingletonServiceContract
    {
        /// <summary>
        /// The WMI class provider name.
        /// </summary>
        internal const string name = "HP_BIOSConfigProvider";

        /// <summary>
        /// The WMI correlation ID.
        /// </summary>
        internal const string correlationId = "1AEA8D13-F8F7-4F18-A4FE-BFFAFA7AC2BC";
        
        /// <summary>
        /// Provider publisher name.
        /// </summary>
        internal const string publisher = "IXVEVO Inc.";

        /// <summary>
        /// Written only by getAliasValueCreateDictionary during a get of a list setting and read
        /// only by SetBiosSettingValue during a put. It maps an alias value to the trimmed native
        /// string first seen for it. Entries are never removed or overwritten, so it lives and
        /// grows for the life of the process.
        /// </summary>
        internal static Dictionary<string, string> AliasValuesToNativeValuesDictionary = new Dictionary<string, string>();

        /// <summary>
        /// These four names are compared against the result of GetActualSettingName to choose the
        /// comma-separated list path in both get and put. The comparison is exact and
        /// case-sensitive.
        /// </summary>
        private const string LEGACY_BOOT_ORDER = "Legacy Boot Order";
        private const string UEFI_BOOT_ORDER = "UEFI Boot Order";
        private const string HBMA_PRIORITY_LIST = "HBMA Priority List";
        private const string PREBOOT_WIFI_PRIORITY_LIST = "Preboot Wi-Fi Auto Connect Profile Priority";
        
        /// <summary>
        /// Specifies possible reset options that a client can call.
        /// </summary>
        public enum ResetOptions
        {
            /// <summary>
            /// Reset acts only on All (3). Settings and Security are declared but make Reset return
            /// RequestiSUnsupported, and Unknown takes the implicit value 4.
            /// </summary>
            Settings = 1,
            Security = 2,
            All = 3,
            Unknown
        }

        /// <summary>
        /// Provider ctor
        /// </summary>
        [ManagementBind]
        public HP_BIOSConfig()
        {
            // The log file lives under the ProgramData folder, with a literal fallback when that
            // environment variable is not set.
            var mikloggPath = Path.Combine(Environment.GetEnvironmentVariable("ProgramData") ?? @"C:\ProgramData", "mikclient", "BiosProviderLog.log");
            var loggingOptions = new NameValueCollection
            {
                {"logging:filePath", mikloggPath},
                {"logging:destination", "Files"},
                {"logging:level", "Information"}
            };
            // Runs on every bind, so the file logger is set up again each time WMI instantiates
            // the provider, at Information level.
            LogInit.CreateLogger(loggingOptions);
        }

        [ManagementProbe,ManagementQualifier("Description", Value = "Provider ID")]
        public override string ID { get { return correlationId; } }

        [ManagementProbe, ManagementQualifier("Description", Value = "BIOS Config Provider")]
        public override string Description { get { return name; } }

        [ManagementProbe, ManagementQualifier("Description", Value = "IXVEVO Inc.")]
        public override string Publisher { get { return publisher; } }

        /// <summary>
        /// Always reports true; per its qualifier, values written through put apply only after a
        /// reboot.
        /// </summary>
        [ManagementProbe, ManagementQualifier("Description", Value = "Reboot Required to apply Settings")]
        public bool RebootRequired { get { return true; } }

        /// <summary>
        /// Read from the executing assembly's metadata on each access rather than cached.
        /// </summary>
        [ManagementProbe, ManagementQualifier("Description", Value = "Provider version")]
        public string Version { get { return Assembly.GetExecutingAssembly().GetName().Version.ToString(); } }

        /// <summary>
        /// Reads pass straight through to State.IsManaged. Writes are ignored without any error
        /// unless State.IsI1Allowed is true at the time of the call.
        /// </summary>
        [ManagementConfiguration,ManagementQualifier("Description", Value = "Allows user to access and modify managed mode")]
        public bool IsManaged { get { return State.IsManaged; } set { if (State.IsI1Allowed) { State.IsManaged = value; } } }

        /// <summary>
        /// Evaluates one get directive. The name VERSION, matched case-insensitively through
        /// ToUpper, returns OK without a Value. Any other name is read through GetBiosSettingValue,
        /// and any non-OK result is collapsed into a GenericFailure item with an empty value, so
        /// the adapter's subcode and cause are not carried over.
        /// </summary>
        private static SiamGetItemResponse evaluateGetOperation(SiamGet operation)
        {
            Log.Information("operation.Name = '{0}'", operation.Name);
            SiamGetItemResponse response;
            if (operation.Name.ToUpper() == "VERSION")
            {
                return new SiamGetItemResponse
                {
                    Code = (int)ItemDispositionCode.OK,
                    Name = operation.Name,
                    InterpretAs = "string",
                    Info = SiamDirective.ItemDispositionCodeDictionary[ItemDispositionCode.OK]
                };
            }
            else
            {
                response = GetBiosSettingValue(operation.Name);
                Log.Information("Ra Ra.Name = '{0}'", response.Value.ToString());
                // Only OK keeps the adapter's response intact, including Subcode, SubcodeInfo and
                // the translated value.
                if (response.Code == (int)ItemDispositionCode.OK)
                {                    
                    return response;
                }
                else
                {
                    Log.Information("Get item not recognized: " + operation.Name);
                    // Every failing code, specific or not, becomes GenericFailure, so each get
                    // item reports only OK or GenericFailure.
                    return new SiamGetItemResponse
                    {
                        Code = (int)ItemDispositionCode.GenericFailure,
                        Name = operation.Name,
                        Value = "",
                        Info = SiamDirective.ItemDispositionCodeDictionary[ItemDispositionCode.GenericFailure]
                    };
                }
            }
        }


        /// <summary>
        /// Logs every alias-to-native pair currently held; it is called after each list translation
        /// so the log shows the dictionary's state at that moment.
        /// </summary>
        public static void DisplayDictionary()
        {
            Log.Information("DisplayDictionary, start");
            foreach (var entry in AliasValuesToNativeValuesDictionary)
            {
                Log.Information("aliasVal = {0} and nativeVal = {1}", entry.Key, entry.Value);
            }
            Log.Information("DisplayDictionary, end");
        }
        /// <summary>
        /// Reverse lookup from one native value to its alias. It finds the alias setting whose Name
        /// equals sAliasName ignoring case, then walks the value groups of that setting's first
        /// definition in order. The first group whose native strings contain sNativeValue exactly
        /// supplies the result, which is that group's Name. For example, with group A listing X and
        /// Y, input Y returns A. The result is empty when either input is empty, the alias file
        /// yields null, no setting or value matches, or an exception is thrown.
        /// </summary>
        private static string getBootOrderDeviceAliasValue(string sAliasName, string sNativeValue)
        {
            Log.Information("Alias setting name = '{0}' sNativeValue = '{1}'", sAliasName, sNativeValue);

            string sAliasSettingValue = string.Empty;
            try
            {
                if (sAliasName != string.Empty && sNativeValue != string.Empty)
                {
                    // The alias definitions are rebuilt from the embedded file on every call,
                    // which means once per entry of a list being translated.
                    var aliasSettings = new Builder(string.Empty).FromEmbeddedAliasFile(false);
                    if (aliasSettings == null)
                    {
                        Log.Information("Failed in FromEmbeddedAliasFile(), aliasSettings is invalid");
                        return sAliasSettingValue;
                    }
                    // The third argument true makes String.Compare ignore case, so the setting
                    // name may differ in case from the alias file.
                    var reqAliasSetting = aliasSettings.Where(p => String.Compare(p.Name, sAliasName, true) == 0).FirstOrDefault();

                    if (reqAliasSetting != null)
                    {
                        bool bFound = false;
                        // Only Settings[0] is searched. An alias with no definitions throws here,
                        // which the catch below turns into an empty result.
                        foreach (SettingValue aliasSettingValue in reqAliasSetting.Settings[0].Values)
                        {
                            foreach (String aliasVal in aliasSettingValue.Values)
                            {
                                // Ordinal, case-sensitive equality. The caller trims the native
                                // value, but the alias file's strings are compared as they stand.
                                if (aliasVal == sNativeValue)
                                {
                                    Log.Information("Found nativeval = '{0}', sNativeValue = '{1}'", aliasVal, sNativeValue);
                                    bFound = true;
                                    // This only leaves the inner loop; bFound then breaks the
                                    // outer loop, so the first matching group in file order wins.
                                    break;
                                }
                            }
                            if (bFound)
                            {
                                sAliasSettingValue = aliasSettingValue.Name;
                                Log.Information("sAliasSettingValue = '{0}', sNativeValue = '{1}'", sAliasSettingValue, sNativeValue);
                                break;
                            }
                        }
                    }
                }
                
            }
            catch (Exception ex)
            {
                Log.Information(string.Format("getBootOrderDeviceAliasValue(), Exception encounterted {0}", ex));
            }
            Log.Information("sAliasSettingValue = '{0}'", sAliasSettingValue);
            return sAliasSettingValue;
        }

        /// <summary>
        /// Converts each native entry of a list setting to its alias, joins the aliases with commas
        /// in input order, and records each alias-to-native pair for later puts. Entries with no
        /// alias are dropped from both the result and the dictionary. For example, natives " A1"
        /// and "B1", where only A1 has alias A, return "A" and add A mapped to "A1".
        /// </summary>
        private static string getAliasValueCreateDictionary(string sSettingName, string[] asValues)
        {
            string sValue = string.Empty;
            try
            {
                foreach (string sNativeVal in asValues)
                {
                    // Trimming here means the trimmed form is both looked up and stored, so a
                    // later put sends the native value without surrounding spaces.
                    string strVal = sNativeVal.Trim();
                    string sAliasVal = getBootOrderDeviceAliasValue(sSettingName, strVal);
                    if (sAliasVal != string.Empty)
                    {
                        // The first native value recorded for an alias is kept. A later get that
                        // maps the same alias to a different native string leaves the stored entry
                        // unchanged.
                        if (!AliasValuesToNativeValuesDictionary.ContainsKey(sAliasVal))
                        {
                            AliasValuesToNativeValuesDictionary[sAliasVal] = strVal;
                            Log.Information("Adding new entry in AliasValuesToNativeValuesDictionary, sAliasVal = '{0}' and sNativeVal = {1}", sAliasVal, strVal);
                        }
                        else
                        {
                            Log.Information("AliasValuesToNativeValuesDictionary already contains sAliasVal = '{0}' and sNativeVal = {1}", sAliasVal, strVal);
                        }
                        sValue += sAliasVal;
                        sValue += ",";
                    }
                }
                // Removes the trailing comma left by the loop; an input with no translatable
                // entries yields an empty string.
                sValue = sValue.TrimEnd(',');
                Log.Information("After trim ending comma from comma separated alias values, sValue= '{0}'", sValue);
            }
            catch (Exception ex)
            {
                // On an exception, such as a null array, the aliases gathered so far are returned
                // without the final trim.
                State.logger.warning(string.Format("GetBiosSettingValue(), Exception encountered {0}", ex));
            }
            DisplayDictionary();
            return sValue;
        }

        /// <summary>
        /// Resolves the requested name to its actual setting name and reads it through a legacy
        /// adapter. List settings come back as a string array and are translated entry by entry
        /// through the dictionary-building helper. All other settings come back as one string and
        /// are translated by GetAliasSettingValue. Value is filled only when the adapter returns
        /// OK. The list path leaves Subcode at 0 and SubcodeInfo empty because that adapter
        /// overload returns neither.
        /// </summary>
        private static SiamGetItemResponse GetBiosSettingValue(string sSettingName)
        {
            Log.Information("Setting name = '{0}'", sSettingName);

            // Reads always use the legacy adapter and set no BIOS password.
            var biosWmiAdapter = new BiosWmiAdapter(AdapteeType.legacy);
            ItemDispositionCode code;
            string[] astrBootParts;

            string sValue = string.Empty;
            int nResultCode = 0;
            string strResultCause = string.Empty;
            string sRealValue = string.Empty;
            string sName = IXVEVO.Manageability.BiosAlias.AliasUtils.GetActualSettingName(sSettingName);

            if (sName == LEGACY_BOOT_ORDER || sName == UEFI_BOOT_ORDER || sName == HBMA_PRIORITY_LIST || sName == PREBOOT_WIFI_PRIORITY_LIST)
            {
                State.logger.information("GetBiosSettingValue(), Its Boot Order Setting, name = '{0}'  sName = {1}", sSettingName, sName);
                code = biosWmiAdapter.GetBiosSettingValue(sName, out astrBootParts);
                // Translation runs before the result code is checked, so the dictionary is updated
                // from whatever array the adapter produced.
                sValue = getAliasValueCreateDictionary(sSettingName, astrBootParts);
                State.logger.information("Setting name is '{0}' and sValue = '{1}'", sName, sValue);
                if (code == ItemDispositionCode.OK)
                {
                    sRealValue = sValue;
                    State.logger.information("Translated setting value = '{0}'", sRealValue);
                }
            }
            else
            {
                code = biosWmiAdapter.GetBiosSettingValue(sName, out sValue, out nResultCode, out strResultCause);
                if (code == ItemDispositionCode.OK)
                {
                    State.logger.information("Raw policy value = '{0}'", sValue);
                    // Translation uses the name as requested rather than the resolved native name,
                    // so the alias mapping of the caller's name decides the displayed value.
                    sRealValue = IXVEVO.Manageability.BiosAlias.AliasUtils.GetAliasSettingValue(sSettingName, sValue);
                    State.logger.information("Translated setting value = '{0}'", sRealValue);
                }
            }
            Log.Information("SiamGetItemResponse.code = {0}.  Value = '{1}'", code, sRealValue);

            // Name echoes the caller's name, not the resolved one, so responses line up with the
            // request items.
            return new SiamGetItemResponse
            {
                Code = (int)code,
                Name = sSettingName,
                Value = sRealValue,
                InterpretAs = "string",
                Subcode = nResultCode,
                SubcodeInfo = strResultCause,
                Info = SiamDirective.ItemDispositionCodeDictionary[code]
            };
        }

        private static SiamPutItemResponse evaluatePutOperation(SiamPut operation)
        {
            Log.Information("operation.Name = '{0}'", operation.Name);

            // A null password makes the legacy path fall back to the stored encoded BIOS password.
            SiamPutItemResponse response = SetBiosSettingValue(operation.Name, operation.Value, operation.BeamParams, null);
            
            Log.Information("SiamPutItemResponse.Code = {0}", response.Code);
            return response;
        }

        /// <summary>
        /// Writes one setting in one of two modes, chosen by whether BEAM parameters are present.
        /// BEAM mode tries each parameter on a wmibap adapter, skips names the platform lacks, and
        /// stops at the first OK. Legacy mode sets the BIOS password on a legacy adapter, maps
        /// alias lists back to native lists through the static dictionary, and tries other
        /// settings' candidate native values in turn. The response's code, subcode and cause are
        /// those of the last write attempted.
        /// </summary>
        private static SiamPutItemResponse SetBiosSettingValue(string sSettingName, string sSettingValue, List<BeamParam> BEAMParams, string biosPassword)
        {
            Log.Information("Policy name = '{0}'", sSettingName);
            BiosWmiAdapter biosWmiAdapter;
            bool wmiBAPEnabled = false;

            // A null or empty list selects legacy mode; only a non-empty list selects BEAM mode.
            if (BEAMParams != null && BEAMParams.Count > 0)
            {
                wmiBAPEnabled = true;
            }
            if (wmiBAPEnabled)
            {
                biosWmiAdapter = new BiosWmiAdapter(AdapteeType.wmibap);
                Log.Information("Beam is enabled");
            }
            else
            {
                biosWmiAdapter = new BiosWmiAdapter(AdapteeType.legacy);
                // Reset passes its own encoded password, while directive-driven puts pass null and
                // use the one held in State.
                if (biosPassword == null)
                {
                    biosWmiAdapter.setBAP(State.wmi.EncodedBap);
                }
                else
                {
                    biosWmiAdapter.setBAP(biosPassword);
                }

                Log.Information("Legacy bios password used");
            }

            ItemDispositionCode responseCode = ItemDispositionCode.OK;
            int responseSubcode = 0;
            string responseCause = string.Empty;


            if (wmiBAPEnabled)
            {
                string strValidSettingName = "";
                string strRequestSettingName = sSettingName;

                // Preset result for the case where no parameter names a setting present on this
                // platform. In that case the loop never writes, and these values are returned.
                responseCode = ItemDispositionCode.GenericFailure;
                responseSubcode = 1;
                responseCause = "WMI result code - " + "Setting is not supported on system.";

                foreach (BeamParam beamParam in BEAMParams)
                {
                    // The parameters reuse sSettingName and sSettingValue, which is why the
                    // request name was saved above for the response.
                    sSettingName = beamParam.Name;

                    /* Passwords are handled separately as UTF-16 */
                    if (sSettingName == "Setup Password")
                    {
                        // The prefix marks the password value for the adapter, as the comment
                        // above notes, while other values pass through unchanged.
                        sSettingValue = "<utf-16/>" + beamParam.Value;
                    }
                    else
                    {
                        sSettingValue = beamParam.Value;
                    }
                    string sBEAMAuth = beamParam.AuthString;

                    /* Check if the BEAM setting is supported on this platform */
                    if (IXVEVO.Manageability.BiosAlias.AliasUtils.IsSettingPresent(sSettingName))
                    {
                        strValidSettingName = sSettingName;
                        Log.Information("Beam mode. Evaluating setting name: {0}", sSettingName);

                        // The parameter's auth string is passed behind a BEAM tag in the same
                        // argument the adapter takes for authorization.
                        string authProps = string.Format("<BEAM/>{0}", sBEAMAuth);


                        responseCode = biosWmiAdapter.SetBiosSettingValue(sSettingName, sSettingValue, authProps, out responseSubcode, out responseCause);

                        // A failed write does not stop the loop, and the next supported parameter
                        // overwrites the result. For example, P1 absent, P2 failing and P3 OK
                        // gives OK named P3. P1 absent and P2 failing gives P2's failure named P2.
                        if (responseCode == ItemDispositionCode.OK)
                        {
                            break;
                        }
                    }
                }

                // The response names the last supported parameter tried, or the original request
                // name when none was supported.
                if (strValidSettingName != "")
                {
                    sSettingName = strValidSettingName;
                }
                else
                {
                    sSettingName = strRequestSettingName;
                }
            }
            else
            {
                string sName = IXVEVO.Manageability.BiosAlias.AliasUtils.GetActualSettingName(sSettingName);
                Log.Information("Legacy mode. Evaluating setting name: {0}", sName);

                // List settings are written as one comma-separated native string, not value by
                // value.
                if (sName == LEGACY_BOOT_ORDER || sName == UEFI_BOOT_ORDER || sName == HBMA_PRIORITY_LIST || sName == PREBOOT_WIFI_PRIORITY_LIST)
                {
                    Log.Information("SetBiosSettingValue(), Its Boot Order Setting, name = '{0}'  sName = {1}", sSettingName, sName);
                    var nativeCommaSepratedVal = string.Empty;
                    var aliasCommaSepratedVal = string.Empty;
                    // Each alias entry is trimmed and looked up in the dictionary filled by
                    // earlier gets; unknown entries are dropped and order is kept. For example,
                    // "A, B, Z" with A mapped to a1 and B mapped to b1 writes "a1,b1". If no entry
                    // is known, an empty string is still sent to the adapter.
                    foreach (var strVal in sSettingValue.Split(','))
                    {
                        string str = strVal.Trim();
                        if (AliasValuesToNativeValuesDictionary.ContainsKey(str))
                        {
                            nativeCommaSepratedVal += AliasValuesToNativeValuesDictionary[str];
                            nativeCommaSepratedVal += ",";
                            aliasCommaSepratedVal += str;
                            aliasCommaSepratedVal += ",";
                            Log.Information("AliasValuesToNativeValuesDictionary contains strVal = '{0}', nativeCommaSepratedVal = '{1}'", str, nativeCommaSepratedVal);
                            Log.Information("AliasValuesToNativeValuesDictionary contains strVal = '{0}', aliasCommaSepratedVal = '{1}'", str, aliasCommaSepratedVal);
                        }
                        else
                        {
                            Log.Information("AliasValuesToNativeValuesDictionary doesnt contain strVal = '{0}'", str);
                        }
                    }
                    nativeCommaSepratedVal = nativeCommaSepratedVal.TrimEnd(',');
                    // The alias string is built only for logging; only the native string is
                    // written.
                    aliasCommaSepratedVal = aliasCommaSepratedVal.TrimEnd(',');
                    Log.Information("nativeCommaSepratedVal = '{0}'", nativeCommaSepratedVal);
                    Log.Information("aliasCommaSepratedVal = '{0}'", aliasCommaSepratedVal);
                    Log.Information("Translated setting name = '{0}'", sName);
                    Log.Information("Translated setting value = '{0}'", nativeCommaSepratedVal);
                    // For legacy BIOS setup we should call WMI  after setting bap and value
                    responseCode = biosWmiAdapter.SetBiosSettingValue(sName, nativeCommaSepratedVal, out responseSubcode, out responseCause);
                    Log.Information("SetBiosSettingValue() result, sName = '{0}', sValue = '{1}', code = '{2}'", sName, nativeCommaSepratedVal, responseCode);
                }
                else
                {
                    // One alias value can map to several native candidates, which are tried in
                    // list order below.
                    List<string> SettingValueList = IXVEVO.Manageability.BiosAlias.AliasUtils.GetActualSettingValueList(sSettingName, sSettingValue);
                    Log.Information("sValueList.Count = '{0}'", SettingValueList.Count);

                    Log.Information("Translated setting name = '{0}'", sName);

                    // Password values are kept out of the log.
                    foreach (string str in SettingValueList)
                    {
                        if (sName != "Setup Password")
                        {
                            Log.Information("Translated setting value = '{0}'", str);
                        }
                    }

                    foreach (string strValue in SettingValueList)
                    {
                        if (sName == "Setup Password")
                        {
                            // Passwords go through the adapter's password call with the value
                            // trimmed; other values are sent as they stand.
                            responseCode = biosWmiAdapter.SetBiosPassword(sName, strValue.Trim(), out responseSubcode, out responseCause);
                            Log.Information("SetBiosPassword() result, sName = '{0}', code = '{1}'", sName, responseCode);
                        }
                        else
                        {
                            /*Multiple Values from alias are handled here*/
                            responseCode = biosWmiAdapter.SetBiosSettingValue(sName, strValue, out responseSubcode, out responseCause);
                            Log.Information("SetBiosSettingValue() result, sName = '{0}', strValue = '{1}', code = '{2}'", sName, strValue, responseCode);
                        }
                        // The loop stops on OK or GenericFailure; any other code moves on to the
                        // next candidate. With an empty list nothing is written, and the preset OK
                        // is returned.
                        if (responseCode == ItemDispositionCode.OK)
                        {
                            break;
                        }
                        if (responseCode == ItemDispositionCode.GenericFailure)
                        {
                            break;
                        }
                    }
                }
            }

            Log.Information("SiamPutItemResponse.Code = {0}.", responseCode);

            return new SiamPutItemResponse
            {
                Code = (int)responseCode,
                Name = sSettingName,
                Subcode = responseSubcode,
                SubcodeInfo = responseCause,
                Info = SiamDirective.ItemDispositionCodeDictionary[responseCode]
            };
        }

        /// <summary>
        /// Builds the exec result item for one directive. Only SetComponentManagedMode yields OK,
        /// and every other method yields GenericFailure, even when exec has already run an embedded
        /// put for it.
        /// </summary>
        private static SiamExecResponseMethodItem evaluateExecOperation(SiamExec operation)
        {
            Log.Information("operation.Method = '{0}'", operation.Method);

            SiamExecResponseMethodItem response;

            if (operation.Method == "SetComponentManagedMode")
            {
                response = new SiamExecResponseMethodItem
                {
                    Code = (int)ItemDispositionCode.OK,
                    Method = operation.Method,
                    Info = SiamDirective.ItemDispositionCodeDictionary[ItemDispositionCode.OK]
                };
            }
            else
            {
                response = new SiamExecResponseMethodItem
                {
                    Code = (int)ItemDispositionCode.GenericFailure,
                    Method = operation.Method,
                    Info = SiamDirective.ItemDispositionCodeDictionary[ItemDispositionCode.GenericFailure]
                };
            }

            Log.Information("SiamExecResponseMethodItem.Code = {0}", response.Code);
            return response;
        }

        #region WMI class methods
        /// <summary>
        /// Method:get
        /// </summary>
        /// <param name="xmlDocument"></param>
        /// <param name="xmlResponse"></param>
        /// <returns></returns>
        [ManagementTask]
        public static int get(string xmlDocument, out string xmlResponse)
        {
            // This stays the return value if anything below throws, in which case xmlResponse is
            // empty.
            var iRet = (int)ProviderOperationResponse.FAILURE;
            var documentParser = new DocumentParser();
            State.logger.information("Execute get operation");

            try
            {
                List<SiamDirective> directives;
                bool bManagedModeRollback = false;

                // Decodes the document as get directives and reports whether it asked for a
                // managed-mode rollback.
                DocumentDispositionCode response = documentParser.DecodeRequestDirectives(
                    xmlDocument,
                    out directives,
                    out bManagedModeRollback,
                    SiamRequestDirectiveType.get);

                if (response != DocumentDispositionCode.OK)
                {
                    Log.Information("DecodeRequestDirectives() failed to process input.  response = {0}", response);
                    xmlResponse = "";
                    iRet = (int)response;
                    Log.Information("iRet = {0}", iRet);
                    return iRet;
                }
                // Rollback requests return RequestiSUnsupported with an empty response and no
                // items evaluated.
                if (bManagedModeRollback)
                {
                    State.logger.warning("Rollback not supported on a get operation");
                    xmlResponse = "";
                    iRet = (int)DocumentDispositionCode.RequestiSUnsupported;
                    Log.Information("iRet = {0}", iRet);
                    return iRet;
                }

                var responses = new SiamGetResponse
                {
                    responses = new List<SiamGetItemResponse>(),
                };

                State.logger.information("Found {0} directives", directives.Count);

                foreach (SiamDirective directive in directives)
                {
                    // The cast relies on the parser having produced SiamGet items for a get-typed
                    // decode.
                    var operation = (SiamGet)directive;
                    State.logger.information("Ra Ra: Adding directive {0}", operation.Name);
                    responses.responses.Add(evaluateGetOperation(operation));
                }

                // The task's return code comes from serialization under an OK document code;
                // per-item failures appear only inside the items.
                iRet = (int)responses.toXml(DocumentDispositionCode.OK, out xmlResponse);
                State.logger.information("Ra Ra: {0}", iRet);
                Log.Information("iRet = {0}", iRet);
                return iRet;
            }
            catch (Exception ex)
            {
                Log.Information(ex.Message);
                if (ex.InnerException != null)
                {
                    Log.Information(ex.InnerException.ToString());
                }

            }
            xmlResponse = "";
            return iRet;
        }

        /// <summary>
        /// Method:put
        /// </summary>
        /// <param name="xmlDocument"></param>
        /// <param name="xmlResponse"></param>
        /// <returns></returns>
        [ManagementTask]
        public static int put(string xmlDocument, out string xmlResponse)
        {
            // Follows the same decode, rollback check and per-directive loop as get, but without a
            // catch block, so exceptions from parsing or evaluation reach the WMI caller.
            var documentParser = new DocumentParser();

            List<SiamDirective> directives;
           bool bManagedModeRollback = false;

            DocumentDispositionCode response = documentParser.DecodeRequestDirectives(
                xmlDocument,
                out directives,
                out bManagedModeRollback,
                SiamRequestDirectiveType.put);

            if (response != DocumentDispositionCode.OK)
            {
                Log.Information("DecodeRequestDirectives failed to process input. Response = {0}", response);
                xmlResponse = "";
                Log.Information("iRet = {0}", (int)response);
                return (int)response;
            }
            if (bManagedModeRollback)
            {
                State.logger.warning("Rollback not supported");
                xmlResponse = "";
                Log.Information("iRet = {0}", (int)DocumentDispositionCode.RequestiSUnsupported);
                return (int)DocumentDispositionCode.RequestiSUnsupported;
            }

            var responses = new SiamPutResponse
            {
                responses = new List<SiamPutItemResponse>(),
            };
            Log.Information("Found {0} directives", directives.Count);

            // Directives are written one at a time in document order; a failed item does not stop
            // later ones.
            foreach (SiamDirective directive in directives)
            {
                var operation = (SiamPut)directive;
                Log.Information("Adding directive {0}", operation.Name);
                responses.responses.Add(evaluatePutOperation(operation));
            }

            var iRet = (int)responses.toXml(DocumentDispositionCode.OK, out xmlResponse);

            Log.Information("iRet = {0}", iRet);

            return iRet;
        }

        /// <summary>
        /// Method:exec
        /// </summary>
        /// <param name="xmlDocument"></param>
        /// <param name="xmlResponse"></param>
        /// <returns></returns>
        [ManagementTask]
        public static int exec(string xmlDocument, out string xmlResponse)
        {
            var documentParser = new DocumentParser();


            List<SiamDirective> directives;
            bool bManagedModeRollback = false;

            DocumentDispositionCode response = documentParser.DecodeRequestDirectives(
                xmlDocument,
                out directives,
                out bManagedModeRollback,
                SiamRequestDirectiveType.exec);

            if (response != DocumentDispositionCode.OK)
            {
                Log.Information("DecodeRequestDirectives failed to process input. Response = {0}", response);
                xmlResponse = "";
                Log.Information("iRet = {0}", (int)response);
                return (int)response;
            }

            // Rollback is checked after this list is built, and the list is discarded when
            // rollback is requested.
            var responses = new SiamExecResponse
            {
                responses = new List<SiamExecResponseMethodItem>(),
            };

            if (bManagedModeRollback)
            {
                State.logger.warning("Rollback not supported");
                xmlResponse = "";
                Log.Information("iRet = {0}", (int)DocumentDispositionCode.RequestiSUnsupported);
                return (int)DocumentDispositionCode.RequestiSUnsupported;
            }

            Log.Information("Found {0} directives", directives.Count);

            foreach (SiamDirective directive in directives)
            {
                var operation = (SiamExec)directive;

                // A managed-mode directive is handed to State.managedMode with the registered
                // provider correlation ID. When that returns false, a GenericFailure item is added
                // and the OK item below is skipped. When it returns true, the loop falls through
                // to add the OK item.
                if (operation.Method.Equals("SetComponentManagedMode"))
                {
                    if(!State.managedMode.SetComponentManagedMode(operation, State.RegisteredProviderCorrelationIdentifier))
                    {
                        var resp = new SiamExecResponseMethodItem
                        {
                            Code = (int)ItemDispositionCode.GenericFailure,
                            Method = operation.Method,
                            Info = SiamDirective.ItemDispositionCodeDictionary[ItemDispositionCode.GenericFailure]
                        };
                        responses.responses.Add(resp);
                        continue;
                    }
                }
                else
                {
                    // For any other method, each parameter named "put" with a non-empty value is
                    // run as a full put document. The inner put's return code is not used, and its
                    // xmlResponse is replaced by the exec serialization below.
                    foreach (SiamExecParameter b in operation.Parameters) {

                        if (b.Name.Equals("put"))
                        {
                            if (!string.IsNullOrEmpty(b.Value))
                            {
                                // The put document can carry passwords, so only its length is logged.
                                Log.Information("SetComponentManagedMode(), b.Name = {0}", b.Name);
                                Log.Information("SetComponentManagedMode(), b.Value length = {0}", b.Value.Length);

                                string strPUTXMLDoc = b.Value;
                                Log.Information("SetComponentManagedMode(), strPUTXMLDoc length = {0}", strPUTXMLDoc.Length);
                                put(strPUTXMLDoc, out xmlResponse);
                            }
                            else
                            {
                                Log.Information("SetComponentManagedMode(), b.Value is empty");
                            }
                        }
                    }
                }

                Log.Information("Adding directive {0}", operation.Method);
                // For methods other than SetComponentManagedMode this adds a GenericFailure item
                // whatever the embedded put achieved.
                responses.responses.Add(evaluateExecOperation(operation));
            }

            var iRet = (int)responses.toXml(DocumentDispositionCode.OK, out xmlResponse);
            Log.Information("iRet = {0}", iRet);
            return iRet;
        }

        /// <summary>
        /// Only option 3 (All) writes anything. It writes the factory-defaults reset and then, when
        /// the alias lookup resolves the security-reset name to something other than itself, also
        /// the security-defaults reset. The password is re-encoded in place first and used as the
        /// legacy BIOS password for both writes. The return value is the last write's code, so a
        /// security reset overwrites the factory reset's result.
        /// </summary>
        [ManagementTask]
        public static int Reset(int reset, string biosPassword)
        {
            SiamPutItemResponse response = null;
            // Passed by reference so the helper can replace biosPassword with its encoded form
            // before it reaches setBAP.
            BiosPasswordHelper.CreateBase64String(biosPassword, ref biosPassword);
            if (reset == (int)ResetOptions.All)
            {
                // Writes go through SetBiosSettingValue with no BEAM parameters, so they always
                // take the legacy path with this password.
                response = SetBiosSettingValue("_ResetFactoryDefaults", "Yes", null, biosPassword);
                Log.Information("SetBiosSettingValue() result, sName = '{0}', strValue = '{1}', code = '{2}'", "_ResetFactoryDefaults", "Yes", response);
                if (IXVEVO.Manageability.BiosAlias.AliasUtils.GetActualSettingName("_ResetSecurityDefaults") != "_ResetSecurityDefaults")
                {
                    response = SetBiosSettingValue("_ResetSecurityDefaults", "Enable", null, biosPassword);
                    Log.Information("SetBiosSettingValue() result, sName = '{0}', strValue = '{1}', code = '{2}'", "_ResetSecurityDefaults", "Enable", response);
                }
            }
            else
            {
                return (int)DocumentDispositionCode.RequestiSUnsupported;
            }
            return response.Code;
        }

        /// <summary>
        /// Scans every alias setting and each of its definitions for a definition whose Name equals
        /// sSettingName exactly, with case. It returns that alias's "en" label; the first match in
        /// file order wins. The label stays empty when nothing matches.
        /// </summary>
        [ManagementTask]
        public static void FromNativeProperty(string sSettingName, out string sDisplayLabel)
        {
            sDisplayLabel = "";
            var aliasSettings = new Builder(string.Empty).FromEmbeddedAliasFile(false);

            foreach (AliasSetting aliasSetting in aliasSettings)
            {
                foreach (SettingDefinition setting in aliasSetting.Settings)
                {
                    if (setting.Name == sSettingName)
                    {
                        sDisplayLabel = aliasSetting.Labels["en"];
                        return;
                    }
                }
            }
        }
        #endregion
    }
    
    /// <summary>
    /// RunInstaller lets standard installer tooling find this class and register the provider's WMI
    /// schema during installation.
    /// </summary>
    [RunInstaller(true)]
    public class BIOSConfigInstaller : System.Management.Instrumentation.DefaultManagementInstaller
    {
        /// <summary>
        /// Adds no steps of its own; committing simply delegates to the default management
        /// installer.
        /// </summary>
        protected override void OnCommitting(System.Collections.IDictionary savedState)
        {
            // This performs the default behavior.
            base.OnCommitting(savedState);
        }
    }
}
