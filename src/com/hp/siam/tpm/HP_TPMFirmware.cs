/*
 * Serves a singleton WMI provider that answers XML request documents for TPM firmware through
 * three tasks: GET, PUT and EXEC. Each task decodes the document into directives and refuses a
 * decode failure or a rollback request with an empty response. Otherwise it turns every directive
 * into one item response and serializes the collected items back to XML as the return code and
 * output string. The EXEC method UpdateTPMFirmware chains the real work: it reads its parameters,
 * reads the installed version from Win32_Tpm, applies OS rules, runs the shared firmware tool,
 * maps the tool's integer result to a status and text, and may restart the machine. Logging and
 * provider registration go through the shared State object, which the constructor registers when
 * State reports it is not yet registered.
 */
using System;
using System.Collections.Generic;
using System.Management;
using System.Management.Instrumentation;
using com.hp.siam.core;
using com.hp.siam.models;
using com.hp.siam.contracts;
using com.hp.dfm.tpmwmi;
using System.Diagnostics;
using System.Reflection;

namespace com.hp.siam.tpm
{
    /// <summary>
    /// Declared as a WMI singleton, so clients see one keyless instance whose probes and tasks are
    /// the members below; the tasks are static and hold no per-instance state.
    /// </summary>
    [ManagementEntity(Name = "HP_TPMFirmware", Singleton = true)]
    [ManagementQualifier("Description", Value = "HP TPM Firmware")]
    public class HP_TPMFirmware : SW_ManagedServiceBase, IzGenericSingletonServiceContract
    {
        /// <summary>
        /// Display name of the provider; the Description probe, the DESCRIPTION GET item and the
        /// registration call all use this value.
        /// </summary>
        internal const string name = "HP_TPMFirmware Provider";
        /// <summary>
        /// Identifier passed only to State.Register in the constructor.
        /// </summary>
        internal const string identifier = "hp-tpm-firmware-provider";
        /// <summary>
        /// Provider correlation identifier: it is assigned to ID in the constructor, returned by
        /// the ID probe and the ID GET item, and passed to State.Register.
        /// </summary>
        internal const string correlationId = "9391f32e-0945-4ac7-ac29-e2ca053d4d1d";
        /// <summary>
        /// Publisher string returned by the Publisher probe and the PUBLISHER GET item, and passed
        /// at registration.
        /// </summary>
        internal const string publisher = "HP Inc.";
        /// <summary>
        /// Single firmware tool instance created at type initialization and shared by every
        /// UpdateTPMFirmware call; its integer result goes through GetTPMStatusCode.
        /// </summary>
        internal static TpmFirmware FirmwareTool = new TpmFirmware();

        // Supported initial/current TPM versions:
        private enum enCURRENT_VER { UNKNOWN, TPM12_640, TPM12_641, TPM12_643, TPM20_740, TPM20_741, TPM20_760, TPM20_761, TPM20_762, TPM20_763, TPM20_785 };
        // bin file resolution:
        private enum enDETERMINE_FIRMWARE_UPDATE_FILE { UNKNOWN, UNSUPPORTED_UPDATE, SUPPORTED_UPDATE, ALREADY_SUPPORTED_UPDATE };

        /// <summary>
        /// Bind constructor that WMI calls to produce the singleton instance. It sets the base ID,
        /// then registers the provider with State if State reports no registration yet.
        /// </summary>
        [ManagementBind]
        public HP_TPMFirmware()
            : base()
        {
            State.logger.tracein();
            this.ID = correlationId;

            if (!State.IsRegistered)
            {
                Assembly executingAssembly = Assembly.GetExecutingAssembly();
                // Four-part assembly version string, the same value the Version probe and the
                // VERSION GET item report.
                string sVersion = executingAssembly.GetName().Version.ToString();
                Guid g = executingAssembly.GetType().GUID;
                State.Register(identifier, name, sVersion, publisher, correlationId, g);
            }
            State.logger.traceout();
        }

        /// <summary>
        /// Always returns the constant correlation identifier, whatever value the base class holds.
        /// </summary>
        [ManagementProbe]
        [ManagementQualifier("Description", Value = "Provider ID")]
        public override string ID
        {
            get { return correlationId; }
        }

        [ManagementProbe]
        [ManagementQualifier("Description", Value = "TPM Provider")]
        public override string Description
        {
            get { return name; }
        }

        [ManagementProbe]
        [ManagementQualifier("Description", Value = "HP Inc.")]
        public override string Publisher
        {
            get { return publisher; }
        }

        /// <summary>
        /// Read from the executing assembly on every access rather than cached.
        /// </summary>
        [ManagementProbe]
        [ManagementQualifier("Description", Value = "Provider version")]
        public string Version
        {
            get
            {
                return Assembly.GetExecutingAssembly().GetName().Version.ToString();
            }
        }

        /// <summary>
        /// Queries WMI on every read and returns the enum name, for example "TPM20_763" for a
        /// ManufacturerVersion starting with 7.63.
        /// </summary>
        [ManagementProbe]
        [ManagementQualifier("Description", Value = "Version of TPM firmware currently installed")]
        public string CurrentTPMVersion
        {
            get
            {
                enCURRENT_VER eCurrentVer;
                // The success flag is ignored; on any failure the out value stays UNKNOWN, so the
                // probe reports "UNKNOWN" rather than failing.
                GetCurrentFirmwareVersion(out eCurrentVer);
                return eCurrentVer.ToString();
            }
        }

        /// <summary>
        /// GET task. The return code is the decoder's code on a decode failure, Failure on a
        /// rollback request, and otherwise whatever toXml returns for the assembled response.
        /// </summary>
        [ManagementTask()]
        public static int GetDocument(string xmlDocument, out string xmlResponse)
        {
            State.logger.tracein();
            int rc;
            List<SiamDirective> directives = null;
            bool bRollback = false;

            DocumentParser parser = new DocumentParser();
            State.logger.verbose("Received GET document: ", xmlDocument);
            // Decodes the document as GET directives and reports whether the request asked for
            // rollback; both out values are used only after a Success code.
            DocumentDispositionCode r = parser.DecodeRequestDirectives(
                xmlDocument,
                out directives,
                out bRollback,
                SiamRequestDirectiveType.GET);

            // A decode failure passes the decoder's own code back as the task result, with an
            // empty response for the caller to ignore.
            if (r != DocumentDispositionCode.Success)
            {
                State.logger.verbose("DecodeRequestDirectives() failed to process input.  response = {0}", r);
                xmlResponse = "";
                rc = (int)r;
            }
            else if (bRollback)
            {
                // A rollback flag makes the whole request fail without evaluating any directive,
                // because a read has nothing to undo.
                State.logger.warning("Rollback not supported on a get operation");
                xmlResponse = "";
                rc = (int)DocumentDispositionCode.Failure;
            }
            else
            {
                // The item list starts empty, so a document with zero directives still serializes
                // as a successful, empty response.
                SiamGetResponse getResponse = new SiamGetResponse()
                {
                    responses = new List<SiamGetItemResponse>()
                };

                State.logger.verbose("Found {0} directives", directives.Count);
                // The foreach casts each decoded directive to SiamGet, which relies on the decoder
                // returning GET directives for a GET request type.
                foreach (SiamGet d in directives)
                {
                    State.logger.verbose("Adding directive {0}", d.Name);
                    // Items are added in directive order, one per directive; an unrecognized name
                    // adds a failure item and does not stop the loop.
                    getResponse.responses.Add(evaluateGetOperation(d));
                }
                rc = (int)getResponse.toXml(DocumentDispositionCode.Success, out xmlResponse);
            }

            State.logger.traceout("iRet = {0}", rc);
            return rc;
        }

        /// <summary>
        /// Maps one GET directive to an item response by name. Matching ignores case, so
        /// "currentTpmVersion" and "CURRENTTPMVERSION" both match, and the name is echoed back
        /// exactly as sent.
        /// </summary>
        private static SiamGetItemResponse evaluateGetOperation(SiamGet operation)
        {
            State.logger.tracein("operation.Name = '{0}'", operation.Name);
            SiamGetItemResponse rsp;
            // ToUpper uses the current culture, and every case label below is written in upper
            // case to match its result.
            switch (operation.Name.ToUpper())
            {
                // The code is Success even when the WMI lookup failed; in that case the value is
                // "UNKNOWN", the same text the CurrentTPMVersion probe gives.
                case "CURRENTTPMVERSION":
                    {
                        ItemDispositionCode r = ItemDispositionCode.Success;
                        enCURRENT_VER eCurrentVer;
                        // Uses the detailed overload, so the value names a specific version such
                        // as TPM12_641, not just the family.
                        GetCurrentFirmwareVersion(out eCurrentVer);
                        rsp = new SiamGetItemResponse()
                        {
                            Code = (int)r,
                            Name = operation.Name,
                            Value = eCurrentVer.ToString(),
                            Info = SiamDirective.ItemDispositionCodeDictionary[ItemDispositionCode.Success],
                        };
                    }
                    break;
                // ID, DESCRIPTION, PUBLISHER and VERSION return the same constants or assembly
                // version as the matching WMI probes, so both access paths agree.
                case "ID":                        
                    {
                        ItemDispositionCode r = ItemDispositionCode.Success;
                        rsp = new SiamGetItemResponse()
                        {
                            Code = (int)r,
                            Name = operation.Name,
                            Value = correlationId,
                            Info = SiamDirective.ItemDispositionCodeDictionary[r],
                        };
                    }
                    break;
                case "DESCRIPTION":
                    {
                        ItemDispositionCode r = ItemDispositionCode.Success;
                        rsp = new SiamGetItemResponse()
                        {
                            Code = (int)r,
                            Name = operation.Name,
                            Value = name,
                            Info = SiamDirective.ItemDispositionCodeDictionary[r],
                        };
                    }
                    break;
                case "PUBLISHER":
                    {
                        ItemDispositionCode r = ItemDispositionCode.Success;
                        rsp = new SiamGetItemResponse()
                        {
                            Code = (int)r,
                            Name = operation.Name,
                            Value = publisher,
                            Info = SiamDirective.ItemDispositionCodeDictionary[r],
                        };
                    }
                    break;
                case "VERSION":
                    {
                        ItemDispositionCode r = ItemDispositionCode.Success;
                        rsp = new SiamGetItemResponse()
                        {
                            Code = (int)r,
                            Name = operation.Name,
                            Value = Assembly.GetExecutingAssembly().GetName().Version.ToString(),
                            Info = SiamDirective.ItemDispositionCodeDictionary[r],
                        };
                    }
                    break;
                // Any other name yields DirectiveFailure with an empty value instead of an
                // exception, so one bad item does not fail the whole document.
                default:
                    State.logger.verbose("Item not recognized: " + operation.Name);
                    rsp = new SiamGetItemResponse()
                    {
                        Code = (int)ItemDispositionCode.DirectiveFailure,
                        Name = operation.Name,
                        Value = "",
                        Info = SiamDirective.ItemDispositionCodeDictionary[ItemDispositionCode.DirectiveFailure],
                    };
                    break;
            }
            State.logger.traceout("SiamGetItemResponse.Code = {0}", rsp.Code);
            return rsp;
        }

        /// <summary>
        /// PUT task with the same decode, rollback and serialization steps as GetDocument. Each
        /// directive is evaluated by evaluatePutOperation, which recognizes no names, so every PUT
        /// item reports DirectiveFailure.
        /// </summary>
        [ManagementTask()]
        public static int PutDocument(string xmlDocument, out string xmlResponse)
        {
            State.logger.tracein();
            DocumentParser parser = new DocumentParser();
            int rc;
            List<SiamDirective> directives = null;
            bool bRollback = false;

            // Decodes with the PUT directive type; the out list is only read on the Success path
            // below.
            DocumentDispositionCode r = parser.DecodeRequestDirectives(
                xmlDocument,
                out directives,
                out bRollback,
                SiamRequestDirectiveType.PUT);

            if (r != DocumentDispositionCode.Success)
            {
                State.logger.verbose("DecodeRequestDirectives failed to process input. Response = {0}", r);
                xmlResponse = ""; // Let the caller catch the failed code.
                rc = (int)r;
            }
            else if (bRollback)
            {
                State.logger.warning("Rollback not supported");
                xmlResponse = ""; // Let the caller catch the failed code.
                rc = (int)DocumentDispositionCode.Failure;
            }
            else
            {
                SiamPutResponse putResponse = new SiamPutResponse()
                {
                    responses = new List<SiamPutItemResponse>()
                };

                State.logger.verbose("Found {0} directives", directives.Count);
                // The foreach casts each directive to SiamPut, matching the PUT request type
                // passed to the decoder.
                foreach (SiamPut d in directives)
                {
                    State.logger.verbose("Adding directive {0}", d.Name);
                    putResponse.responses.Add(evaluatePutOperation(d));
                }
                // The document-level code is Success even when every item failed; per-item
                // failures are carried inside the items.
                rc = (int)putResponse.toXml(DocumentDispositionCode.Success, out xmlResponse);
            }

            State.logger.traceout("iRet = {0}", rc);
            return rc;
        }

        /// <summary>
        /// Evaluates one PUT directive. The switch has only a default branch, so every name is
        /// logged as unrecognized and answered with DirectiveFailure and no Value.
        /// </summary>
        private static SiamPutItemResponse evaluatePutOperation(SiamPut operation)
        {
            State.logger.tracein("operation.Name = '{0}'", operation.Name);

            // Matching would ignore case, as in evaluateGetOperation, once named cases are added
            // above the default.
            switch (operation.Name.ToUpper())
            {
                default:
                    State.logger.verbose("Item not recognized: " + operation.Name);
                    break;
            }

            // If we got here then it probably means that we did not recognize the method.
            SiamPutItemResponse rsp = new SiamPutItemResponse()
            {
                Code = (int)ItemDispositionCode.DirectiveFailure,
                Name = operation.Name,
                Info = SiamDirective.ItemDispositionCodeDictionary[ItemDispositionCode.DirectiveFailure],
            };

            State.logger.traceout("SiamPutItemResponse.Code = {0}", rsp.Code);
            return rsp;
        }

        /// <summary>
        /// EXEC task. It decodes EXEC directives, refuses rollback, and gives each method one
        /// response item. SetComponentManagedMode is first applied through State.managedMode. For
        /// any other method, a non-empty "put" parameter is run as a nested PUT document before the
        /// method itself is evaluated.
        /// </summary>
        [ManagementTask()]
        public static int ExecuteDocument(string xmlDocument, out string xmlResponse)
        {
            State.logger.tracein();
            DocumentParser parser = new DocumentParser();
            int rc;
            List<SiamDirective> directives = null;
            bool bRollback = false;

            // Decodes with the EXEC directive type; on Success the list holds SiamExec items with
            // a Method name and Parameters.
            DocumentDispositionCode r = parser.DecodeRequestDirectives(
                xmlDocument,
                out directives,
                out bRollback,
                SiamRequestDirectiveType.EXEC);

            if (r != DocumentDispositionCode.Success)
            {
                State.logger.verbose("DecodeRequestDirectives failed to process input. Response = {0}", r);
                xmlResponse = "";
                rc = (int)r;
            }
            else
            {
                // The response object is built before the rollback check, but on rollback it is
                // discarded and the result is Failure with an empty response.
                SiamExecResponse execResponse = new SiamExecResponse()
                {
                    responses = new List<SiamExecResponseMethodItem>()
                };
                if (bRollback)
                {
                    State.logger.warning("Rollback not supported");
                    xmlResponse = "";
                    rc = (int)DocumentDispositionCode.Failure;
                }
                else
                {
                    State.logger.verbose("Found {0} directives", directives.Count);
                    foreach (SiamExec d in directives)
                    {
                        // Method names are compared case-sensitively here and in
                        // evaluateExecOperation, unlike the case-insensitive GET names.
                        if (d.Method.Equals("SetComponentManagedMode"))
                        {
                            // On failure the method gets a DirectiveFailure item, and continue
                            // skips evaluateExecOperation so the method is not answered twice. On
                            // success it falls through to evaluateExecOperation, which reports
                            // Success.
                            if (!State.managedMode.SetComponentManagedMode(d, State.RegisteredProviderCorrelationIdentifier))
                            {
                                SiamExecResponseMethodItem bad = new SiamExecResponseMethodItem()
                                {
                                    Code = (int)ItemDispositionCode.DirectiveFailure,
                                    Method = d.Method,
                                    Info = SiamDirective.ItemDispositionCodeDictionary[ItemDispositionCode.DirectiveFailure],
                                };
                                execResponse.responses.Add(bad);
                                continue;
                            }
                        }
                        else
                        {
                            // Every parameter is scanned, so several "put" parameters on one
                            // method each trigger their own nested PUT call, in order.
                            foreach (SiamExecParameter p in d.Parameters)
                            {
                                // Parameter names are compared case-sensitively; only the exact
                                // name "put" is treated as an embedded document.
                                if (p.Name.Equals("put"))
                                {
                                    if (!string.IsNullOrEmpty(p.Value))
                                    {
                                        State.logger.verbose("SetComponentManagedMode(), b.Name = {0}", p.Name);
                                        State.logger.verbose("SetComponentManagedMode(), b.Name = {0}", p.Value);
                                        string strPUTXMLDoc = p.Value;
                                        State.logger.verbose("SetComponentManagedMode(), strPUTXMLDoc = {0}", strPUTXMLDoc);
                                        // The parameter value is passed whole to PutDocument as a
                                        // complete PUT request document, and this runs before the
                                        // method is evaluated below.
                                        PutDocument(strPUTXMLDoc, out xmlResponse);
                                    }
                                    else
                                    {
                                        State.logger.verbose("SetComponentManagedMode(), b.Value is empty");
                                    }
                                }
                            }
                        }
                        State.logger.verbose("Adding directive {0}", d.Method);
                        // Every non-SetComponentManagedMode method, and a SetComponentManagedMode
                        // whose mode change succeeded, gets exactly one item from
                        // evaluateExecOperation.
                        execResponse.responses.Add(evaluateExecOperation(d));
                    }
                    // The returned code and xmlResponse come from serializing all collected method
                    // items with document-level Success.
                    rc = (int)execResponse.toXml(DocumentDispositionCode.Success, out xmlResponse);
                }
            }

            State.logger.traceout("iRet = {0}", rc);
            return rc;
        }

        /// <summary>
        /// Dispatches one EXEC method by exact, case-sensitive name. UpdateTPMFirmware does the
        /// firmware work, SetComponentManagedMode only confirms a change already applied by
        /// ExecuteDocument, and any other name gets DirectiveFailure.
        /// </summary>
        private static SiamExecResponseMethodItem evaluateExecOperation(SiamExec operation)
        {
            State.logger.tracein("operation.Method = '{0}'", operation.Method);

            SiamExecResponseMethodItem rsp;
            switch (operation.Method)
            {
                case "UpdateTPMFirmware":
                    rsp = UpdateTPMFirmware(operation);
                    break;

                case "SetComponentManagedMode":
                    // Success here only reports that the mode change already applied earlier in
                    // ExecuteDocument did not fail; nothing is applied again.
                    rsp = new SiamExecResponseMethodItem()
                    {
                        Code = (int)ItemDispositionCode.Success,
                        Method = operation.Method,
                        Info = SiamDirective.ItemDispositionCodeDictionary[ItemDispositionCode.Success],
                    };
                    break;

                default:
                    rsp = new SiamExecResponseMethodItem()
                    {
                        Code = (int)ItemDispositionCode.DirectiveFailure,
                        Method = operation.Method,
                        Info = SiamDirective.ItemDispositionCodeDictionary[ItemDispositionCode.DirectiveFailure]
                    };
                    break;
            }

            State.logger.traceout("SiamExecResponseMethodItem.Code = {0}", rsp.Code);
            return rsp;
        }

        /// <summary>
        /// Runs the firmware update as a chain of checks: parameters, then current version, then OS
        /// rules, then the tool call. The first failing check picks the status. The response Code
        /// is the status enum's integer value, and Info is its text from
        /// GetErrorTextForTPMStatusCode.
        /// </summary>
        private static SiamExecResponseMethodItem UpdateTPMFirmware(SiamExec operation)
        {
            State.logger.tracein();

            // Starts at success, so only a failed check or the tool's mapped result can change the
            // reported status.
            enTPM_STATUS_CODE eStatus = enTPM_STATUS_CODE.TPM_STATUS_SUCCESS;
            SiamExecResponseMethodItem response;

            enTARGET_VER eTargetVer;
            bool bReboot;
            // Both targetVersion and reboot must be present and valid; otherwise the chain stops
            // with MISSING_PARAMETERS.
            bool bStatus = ExtractParameters(operation, out eTargetVer, out bReboot);

            if (bStatus)
            {
                enCURRENT_VER eCurrentVer;
                bStatus = GetCurrentFirmwareVersion(out eCurrentVer);
                if (bStatus)
                {
                    // OS checks run only once the current version is known, because the Windows 7
                    // rule depends on whether the TPM starts at 1.2.
                    bStatus = ValidateOSRules(eCurrentVer, eTargetVer);
                    if (bStatus)
                    {
                        // All checks pass, perform TPM firmware update.
                        eStatus = GetTPMStatusCode(FirmwareTool.UpdateTPMFirmware(eTargetVer));

                        // The restart happens only when reboot=true was requested and the tool
                        // reported SUCCESS, SUCCESS_REBOOT or SUCCESS_ROLLBACK. RebootSystem
                        // returns right after starting the restart, so the response below is still
                        // built and returned.
                        if (bReboot && (eStatus == enTPM_STATUS_CODE.TPM_STATUS_SUCCESS || eStatus == enTPM_STATUS_CODE.TPM_STATUS_SUCCESS_REBOOT || eStatus == enTPM_STATUS_CODE.TPM_STATUS_SUCCESS_ROLLBACK))
                        {
                            State.logger.information("Restarting system to complete TPM firmware update.");
                            RebootSystem();
                        }
                        // If our current version is already target version, WMI object returns TPM_STATUS_NO_TPM_BIN_FILE, which is fine.
                        else if (eStatus == enTPM_STATUS_CODE.TPM_STATUS_NO_TPM_BIN_FILE)
                        {
                            enTARGET_VER eCurrentFamily;
                            // The out type enTARGET_VER selects the family overload, so the
                            // installed version is reduced to TPM12, TPM20 or UNKNOWN for
                            // comparison with the requested target.
                            GetCurrentFirmwareVersion(out eCurrentFamily);
                            // Example: the tool returns 257, which maps to NO_TPM_BIN_FILE, on a
                            // 7.63 TPM with target TPM2.0. The family is TPM20, so the result
                            // becomes SUCCESS; with target TPM1.2 it stays NO_TPM_BIN_FILE.
                            if (eCurrentFamily == eTargetVer)
                            {
                                State.logger.information("TPM firmware is already set to expected version.");
                                eStatus = enTPM_STATUS_CODE.TPM_STATUS_SUCCESS;
                            }
                        }
                    }
                    else
                    {
                        State.logger.information("Requested TPM update is not supported on the client OS.");
                        // The OS rules rejected the request, so the tool is never called.
                        eStatus = enTPM_STATUS_CODE.TPM_STATUS_OS_NOT_SUPPORTED;
                    }
                }
                else
                {
                    State.logger.information("No update is available for current TPM version.");
                    eStatus = enTPM_STATUS_CODE.TPM_STATUS_CURRENT_VERSION_NOT_SUPPORTED;
                }
            }
            else
            {
                State.logger.information("Missing required parameters for UpdateTPMFirmware method.");
                eStatus = enTPM_STATUS_CODE.TPM_STATUS_MISSING_PARAMETERS;
            }
            // Every path through the method, success or failure, ends here with one response item.
            response = new SiamExecResponseMethodItem()
            {
                Code = (int)eStatus,
                Method = operation.Method,
                Info = GetErrorTextForTPMStatusCode(eStatus),
            };
            State.logger.traceout("SiamExecResponseMethodItem.Code = {0}, Info = {1}", response.Code, response.Info);
            return response;
        }

        /// <summary>
        /// Reads the two required EXEC parameters. targetVersion must be exactly "TPM1.2" or
        /// "TPM2.0", and reboot must parse with bool.TryParse, which accepts "true" or "false" in
        /// any letter case. The method returns true only when both were found valid.
        /// </summary>
        private static bool ExtractParameters(SiamExec operation, out enTARGET_VER eTargetVer, out bool bReboot)
        {
            State.logger.tracein();
            bool bStatus = false;
            bool bTargetVersion = false;
            bool bRebootValue = false;

            // Defaults leave the out values defined even when the method returns false; callers
            // act on them only after a true result.
            eTargetVer = enTARGET_VER.UNKNOWN;
            bReboot = false;

            foreach (SiamExecParameter b in operation.Parameters) //Check if all the parameter entered in input xml are correct 
            {
                // Parameter names are case-sensitive, so "TargetVersion" falls to the default
                // branch and counts as missing.
                switch (b.Name)
                {
                    case "targetVersion":
                        // Example: "TPM2.0" gives TPM20, while "tpm2.0" or "2.0" is logged as
                        // unknown and leaves targetVersion unset unless another valid entry
                        // appears later.
                        if (b.Value == "TPM1.2")
                        {
                            eTargetVer = enTARGET_VER.TPM12;
                            bTargetVersion = true;
                        }
                        else if (b.Value == "TPM2.0")
                        {
                            eTargetVer = enTARGET_VER.TPM20;
                            bTargetVersion = true;
                        }
                        else
                        {
                            State.logger.warning("Unknown value '{0}' for parameter '{1}' in method '{2}'.  Please use 'TPM1.2' or 'TPM2.0'", b.Value, b.Name, operation.Method);
                        }
                        break;
                    case "reboot":
                        // When parsing fails, TryParse sets bReboot to false and the parameter
                        // does not count as received.
                        if (!bool.TryParse(b.Value, out bReboot))
                        {
                            State.logger.warning("Unable to parse '{0}' parameter value '{1}' as a Boolean in method '{2}'.  Please use 'true' or 'false'", b.Name, b.Value, operation.Method);
                        }
                        else
                        {
                            bRebootValue = true;
                        }
                        break;
                    default:
                        State.logger.warning("Unknown parameter sent to {0} method: '{1}'", operation.Method, b.Name);
                        break;
                }
                // Scanning stops as soon as both values are valid, so later parameters are not
                // read; an earlier duplicate is overwritten by a later valid one found before that
                // point.
                if (bTargetVersion && bRebootValue)
                {
                    break;
                }
            }
            if (bTargetVersion && bRebootValue)
            {
                bStatus = true;
            }
            else
            {
                State.logger.warning("Did not get both 'targetVersion' and 'reboot' parameters in method '{0}'", operation.Method);
            }
            State.logger.traceout("bStatus = {0}.  targetVersion = '{1}', reboot = {2}", bStatus, eTargetVer.ToString(), bReboot);
            return bStatus;
        }

        /// <summary>
        /// Reads Win32_Tpm from the root\CIMV2\Security\MicrosoftTpm namespace and maps the first
        /// two dot-separated fields of ManufacturerVersion to an enCURRENT_VER value. Example:
        /// "7.63.3353.0" gives "7.63", which maps to TPM20_763. Returns false when no instance is
        /// found, when the version is not listed, or when WMI throws a ManagementException.
        /// </summary>
        private static bool GetCurrentFirmwareVersion(out enCURRENT_VER eCurrentFirmwareVersion)
        {
            State.logger.tracein();

            bool bStatus = true;
            eCurrentFirmwareVersion = enCURRENT_VER.UNKNOWN;
            try
            {
                ManagementObjectSearcher managementObjectSearcher = new ManagementObjectSearcher("root\\CIMV2\\Security\\MicrosoftTpm", "SELECT * FROM Win32_Tpm");
                // Get() runs the query; the loop below runs it again to enumerate the results.
                if (managementObjectSearcher.Get().Count == 0)
                {
                    State.logger.error("Could not find class Win32_Tpm in namespace root\\CIMV2\\Security\\MicrosoftTpm");
                    bStatus = false;
                }
                else
                {
                    // With several instances, the last mapped version is the one returned, and any
                    // unrecognized instance makes the overall result false.
                    foreach (ManagementObject managementObject in managementObjectSearcher.Get())
                    {
                        string manufacturerVersion = (string)managementObject["ManufacturerVersion"];
                        State.logger.verbose("Win32_Tpm.ManufacturerVersion = '{0}'", manufacturerVersion);
                        string[] asVersionFields = manufacturerVersion.Split(new char[] { '.' });
                        // A version with fewer than two fields, such as "7", cannot form a
                        // major.minor key and is treated as unsupported.
                        if (asVersionFields.Length > 1)
                        {
                            // Only major and minor are compared, so any build and revision under a
                            // listed pair map to the same value, for example 6.41.x.y to
                            // TPM12_641.
                            switch (asVersionFields[0] + "." + asVersionFields[1])
                            {
                                case "6.40":
                                    eCurrentFirmwareVersion = enCURRENT_VER.TPM12_640;
                                    break;
                                case "6.41":
                                    eCurrentFirmwareVersion = enCURRENT_VER.TPM12_641;
                                    break;
                                case "6.43":
                                    eCurrentFirmwareVersion = enCURRENT_VER.TPM12_643;
                                    break;
                                case "7.40":
                                    eCurrentFirmwareVersion = enCURRENT_VER.TPM20_740;
                                    break;
                                case "7.41":
                                    eCurrentFirmwareVersion = enCURRENT_VER.TPM20_741;
                                    break;
                                case "7.60":
                                    eCurrentFirmwareVersion = enCURRENT_VER.TPM20_760;
                                    break;
                                case "7.61":
                                    eCurrentFirmwareVersion = enCURRENT_VER.TPM20_761;
                                    break;
                                case "7.62":
                                    eCurrentFirmwareVersion = enCURRENT_VER.TPM20_762;
                                    break;
                                case "7.63":
                                    eCurrentFirmwareVersion = enCURRENT_VER.TPM20_763;
                                    break;
                                case "7.85":
                                    eCurrentFirmwareVersion = enCURRENT_VER.TPM20_785;
                                    break;
                                // An unlisted pair such as "5.81" sets the result to false but
                                // leaves the value from any earlier instance, or UNKNOWN.
                                default:
                                    State.logger.warning("Unknown/unsupported initial TPM firmware version: {0}", manufacturerVersion);
                                    bStatus = false;
                                    break;
                            }
                        }
                        else
                        {
                            State.logger.warning("Unknown/unsupported initial TPM firmware version: {0}", manufacturerVersion);
                            bStatus = false;
                        }
                    }
                    State.logger.information("GetCurrentFirmwareVersion(), eCurrentFirmwareVersion = {0}", eCurrentFirmwareVersion);
                }
            }
            catch (ManagementException ex)
            {
                // Only ManagementException is caught here; the status becomes false and the
                // version stays UNKNOWN or the last one mapped.
                State.logger.error("Exception caught while trying to retrieve current TPM firmware version:" + ex.Message);
                bStatus = false;
            }
            State.logger.traceout("bStatus = {0}.  eCurrentFirmwareVersion = {1}", bStatus, eCurrentFirmwareVersion.ToString());
            return bStatus;
        }

        // Prototype to support calling WMI method with appropriate types
        private static bool GetCurrentFirmwareVersion(out enTARGET_VER eCurrentFirmwareVersion)
        {
            // Reduces the detailed version to its family: every TPM12_* value becomes TPM12, every
            // TPM20_* value becomes TPM20, and UNKNOWN becomes UNKNOWN. The success flag from the
            // detailed lookup is passed through unchanged.
            State.logger.tracein();
            bool bStatus = true;

            enCURRENT_VER eTPMCurrentVer;
            bStatus = GetCurrentFirmwareVersion(out eTPMCurrentVer);

            // A failed lookup leaves UNKNOWN, which reaches the default branch, so the family is
            // UNKNOWN and never equals a parsed target.
            switch (eTPMCurrentVer)
            {
                case enCURRENT_VER.TPM12_640:
                    eCurrentFirmwareVersion = enTARGET_VER.TPM12;
                    break;
                case enCURRENT_VER.TPM12_641:
                    eCurrentFirmwareVersion = enTARGET_VER.TPM12;
                    break;
                case enCURRENT_VER.TPM12_643:
                    eCurrentFirmwareVersion = enTARGET_VER.TPM12;
                    break;
                case enCURRENT_VER.TPM20_740:
                    eCurrentFirmwareVersion = enTARGET_VER.TPM20;
                    break;
                case enCURRENT_VER.TPM20_741:
                    eCurrentFirmwareVersion = enTARGET_VER.TPM20;
                    break;
                case enCURRENT_VER.TPM20_760:
                    eCurrentFirmwareVersion = enTARGET_VER.TPM20;
                    break;
                case enCURRENT_VER.TPM20_761:
                    eCurrentFirmwareVersion = enTARGET_VER.TPM20;
                    break;
                case enCURRENT_VER.TPM20_762:
                    eCurrentFirmwareVersion = enTARGET_VER.TPM20;
                    break;
                case enCURRENT_VER.TPM20_763:
                    eCurrentFirmwareVersion = enTARGET_VER.TPM20;
                    break;
                case enCURRENT_VER.TPM20_785:
                    eCurrentFirmwareVersion = enTARGET_VER.TPM20;
                    break;
                default:
                    eCurrentFirmwareVersion = enTARGET_VER.UNKNOWN;
                    break;
            }
            return bStatus;
        }

        /// <summary>
        /// Returns false when the OS version is below 6.1, or when a TPM starting at 1.2 is asked
        /// to move to 2.0 on exactly version 6.1. Every other combination passes.
        /// </summary>
        private static bool ValidateOSRules(enCURRENT_VER eCurrentVer, enTARGET_VER eTargetVer)
        {
            State.logger.tracein("eCurrentVer = {0}, eTargetVer = {1}", eCurrentVer.ToString(), eTargetVer.ToString());
            bool bStatus = true;
            // OS Restriction on 1.2 versions of firmware:
            Version sysVersion = Environment.OSVersion.Version;
            // Example: version 6.0 fails here; 6.1 and 10.0 pass this test and go on to the
            // 1.2-specific rule.
            if (sysVersion.Major < 6 || (sysVersion.Major == 6 && sysVersion.Minor < 1))
            {
                State.logger.warning("TPM Firmware updates are not supported on OSes older than Windows 7 (6.1).  Detected: major: {0}, minor: {1}",
                                     sysVersion.Major,
                                     sysVersion.Minor);
                bStatus = false;
            }
            else if (eCurrentVer == enCURRENT_VER.TPM12_640 || eCurrentVer == enCURRENT_VER.TPM12_641 || eCurrentVer == enCURRENT_VER.TPM12_643)
            {
                // Additional OS restriction specifically for initial TPM 1.2 versions:
                if (eTargetVer == enTARGET_VER.TPM20 && sysVersion.Major == 6 && sysVersion.Minor == 1) // Windows 7 --> TPM 2.0 indicator
                {
                    // Reached only for a 6.40, 6.41 or 6.43 start with target TPM20 on exactly
                    // 6.1. The same TPM moving 1.2 to 1.2 on 6.1, or to 2.0 on 6.2 or later, is
                    // allowed.
                    State.logger.warning("TPM Firmware update from 1.2 to 2.0 is not supported on Windows 7");
                    bStatus = false;
                }
            }

            State.logger.traceout("bStatus = {0}", bStatus);
            return bStatus;
        }

        /// <summary>
        /// Picks the update file name for a current version and target family from a fixed table.
        /// Each known version maps to one 1.2 and one 2.0 file. The result is UNSUPPORTED_UPDATE,
        /// SUPPORTED_UPDATE or ALREADY_SUPPORTED_UPDATE; the UNKNOWN member is never returned.
        /// </summary>
        private static enDETERMINE_FIRMWARE_UPDATE_FILE DetermineFirmwareBinFile(enCURRENT_VER eCurrentVer, enTARGET_VER eTargetVer, out string sBinFile)
        {
            State.logger.tracein("DetermineFirmwareBinFile(), start");
            State.logger.verbose("eCurrentVer = {0}, eTargetVer = {1}", eCurrentVer.ToString(), eTargetVer.ToString());
            // Starts as unsupported and the file name starts empty, so a missing table entry or an
            // unmatched target needs no extra branch.
            enDETERMINE_FIRMWARE_UPDATE_FILE eFirmwareUpdate = enDETERMINE_FIRMWARE_UPDATE_FILE.UNSUPPORTED_UPDATE;
            sBinFile = "";

            // All combinations of updates:
            Dictionary<enCURRENT_VER, List<Tuple<enTARGET_VER, string>>> dictSupportedUpdates = new Dictionary<enCURRENT_VER, List<Tuple<enTARGET_VER, string>>>()
            {
                { enCURRENT_VER.TPM12_640, new List<Tuple<enTARGET_VER, string>>() { new Tuple<enTARGET_VER, string>(enTARGET_VER.TPM12, "TPM12_6.40.190.0_to_TPM12_6.43.245.0.BIN"),
                                                                                     new Tuple<enTARGET_VER, string>(enTARGET_VER.TPM20, "TPM12_6.40.190.0_to_TPM20_7.63.3353.0.BIN") } },

                { enCURRENT_VER.TPM12_641, new List<Tuple<enTARGET_VER, string>>() { new Tuple<enTARGET_VER, string>(enTARGET_VER.TPM12, "TPM12_6.41.197.0_to_TPM12_6.43.245.0.BIN"),
                                                                                     new Tuple<enTARGET_VER, string>(enTARGET_VER.TPM20, "TPM12_6.41.197.0_to_TPM20_7.63.3353.0.BIN") } },

                { enCURRENT_VER.TPM12_643, new List<Tuple<enTARGET_VER, string>>() { new Tuple<enTARGET_VER, string>(enTARGET_VER.TPM12, "TPM12_6.43.243.0_to_TPM12_6.43.245.0.BIN"),
                                                                                     new Tuple<enTARGET_VER, string>(enTARGET_VER.TPM20, "TPM12_6.43.243.0_to_TPM20_7.63.3353.0.BIN") } },

                { enCURRENT_VER.TPM20_740, new List<Tuple<enTARGET_VER, string>>() { new Tuple<enTARGET_VER, string>(enTARGET_VER.TPM12, "TPM20_7.40.2098.0_to_TPM12_6.43.245.0.BIN"),
                                                                                     new Tuple<enTARGET_VER, string>(enTARGET_VER.TPM20, "TPM20_7.40.2098.0_to_TPM20_7.63.3353.0.BIN") } },

                { enCURRENT_VER.TPM20_741, new List<Tuple<enTARGET_VER, string>>() { new Tuple<enTARGET_VER, string>(enTARGET_VER.TPM12, "TPM20_7.41.2375.0_to_TPM12_6.43.245.0.BIN"),
                                                                                     new Tuple<enTARGET_VER, string>(enTARGET_VER.TPM20, "TPM20_7.41.2375.0_to_TPM20_7.63.3353.0.BIN") } },

                { enCURRENT_VER.TPM20_760, new List<Tuple<enTARGET_VER, string>>() { new Tuple<enTARGET_VER, string>(enTARGET_VER.TPM12, "TPM20_7.60.2677.0_to_TPM12_6.43.245.0.BIN"),
                                                                                     new Tuple<enTARGET_VER, string>(enTARGET_VER.TPM20, "TPM20_7.60.2677.0_to_TPM20_7.63.3353.0.BIN") } },

                { enCURRENT_VER.TPM20_761, new List<Tuple<enTARGET_VER, string>>() { new Tuple<enTARGET_VER, string>(enTARGET_VER.TPM12, "TPM20_7.61.2785.0_to_TPM12_6.43.245.0.BIN"),
                                                                                     new Tuple<enTARGET_VER, string>(enTARGET_VER.TPM20, "TPM20_7.61.2785.0_to_TPM20_7.63.3353.0.BIN") } },

                { enCURRENT_VER.TPM20_762, new List<Tuple<enTARGET_VER, string>>() { new Tuple<enTARGET_VER, string>(enTARGET_VER.TPM12, "TPM20_7.62.3126.0_to_TPM12_6.43.245.0.BIN"),
                                                                                     new Tuple<enTARGET_VER, string>(enTARGET_VER.TPM20, "TPM20_7.62.3126.0_to_TPM20_7.63.3353.0.BIN") } },

                { enCURRENT_VER.TPM20_763, new List<Tuple<enTARGET_VER, string>>() { new Tuple<enTARGET_VER, string>(enTARGET_VER.TPM12, "TPM20_7.63.3144.0_to_TPM12_6.43.245.0.BIN"),
                                                                                     new Tuple<enTARGET_VER, string>(enTARGET_VER.TPM20, "TPM20_7.63.3144.0_to_TPM20_7.63.3353.0.BIN") } },
            };
            // Lookup specific update
            List<Tuple<enTARGET_VER, string>> targetSupportedUpdates;
            // TPM20_785 and UNKNOWN have no table entry, so both end as UNSUPPORTED_UPDATE with an
            // empty file name.
            bool bUpdateStatus = dictSupportedUpdates.TryGetValue(eCurrentVer, out targetSupportedUpdates);
            if (!bUpdateStatus)
            {
                State.logger.error("Unsupported update: from eCurrentVer:{0} to eTargetVer:{1}", eCurrentVer.ToString(), eTargetVer.ToString());
                eFirmwareUpdate = enDETERMINE_FIRMWARE_UPDATE_FILE.UNSUPPORTED_UPDATE;
            }
            else
            {
                // Determine file name:
                foreach (Tuple<enTARGET_VER, string> u in targetSupportedUpdates)
                {
                    // Both entries are checked; only the one whose family equals the target sets
                    // the file name, and a target of UNKNOWN matches neither.
                    if (eTargetVer == u.Item1)
                    {
                        sBinFile = u.Item2;
                        eFirmwareUpdate = enDETERMINE_FIRMWARE_UPDATE_FILE.SUPPORTED_UPDATE;
                    }

                    // Logged on every pass, so before the match the logged file name can still be
                    // empty.
                    State.logger.verbose("eCurrentVer:{0}, eTargetVer:{1}, sBinFile:{2}", eCurrentVer.ToString(), eTargetVer.ToString(), sBinFile);
                }
            }
            // Last check to see if updates are not needed since we are already at the latest/greatest version
            // TPM12_643 --> TPM12 or TPM20_763 --> TPM20
            if ((eCurrentVer == enCURRENT_VER.TPM12_643 && eTargetVer == enTARGET_VER.TPM12) || (eCurrentVer == enCURRENT_VER.TPM20_763 && eTargetVer == enTARGET_VER.TPM20))
            {
                State.logger.verbose("System is already at the latest TPM {0} firmware version.  No flash necessary.", eTargetVer);
                // This overrides SUPPORTED_UPDATE for TPM12_643 with target TPM12 and for
                // TPM20_763 with target TPM20. The file name found in the table is still returned
                // alongside it.
                eFirmwareUpdate = enDETERMINE_FIRMWARE_UPDATE_FILE.ALREADY_SUPPORTED_UPDATE;
            }

            State.logger.information("eFirmwareUpdate = {0}.  sBinFile = '{1}'", eFirmwareUpdate, sBinFile);
            State.logger.traceout("DetermineFirmwareBinFile(), end");
            return eFirmwareUpdate;
        }

        /// <summary>
        /// Starts shutdown with /r /t 0, a restart with no countdown, in a hidden window. It does
        /// not wait for the process, so the caller keeps running until the system goes down.
        /// </summary>
        private static void RebootSystem()
        {
            //Restart the system immediately without timing out
            Process process = new Process();
            process.StartInfo.FileName = "shutdown";
            process.StartInfo.Arguments = "/r /t 0";
            process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            process.Start();
        }

        /// <summary>
        /// Maps the firmware tool's integer result to a status value through a lookup table that is
        /// rebuilt on each call. Example: 3010 gives SUCCESS_REBOOT, -104 gives MISSING_TPM_CONFIG,
        /// and an unlisted value such as 999 gives UNKNOWN_ERROR.
        /// </summary>
        private static enTPM_STATUS_CODE GetTPMStatusCode(int iStatusCode)
        {
            enTPM_STATUS_CODE eStatusCode = enTPM_STATUS_CODE.TPM_STATUS_SUCCESS;

            // The keys are Int64, and the int argument widens to long for the lookup, so negative
            // results match the negative keys.
            bool bStatus = new Dictionary<Int64, enTPM_STATUS_CODE>()
            {
                { 0L, enTPM_STATUS_CODE.TPM_STATUS_SUCCESS },
                { 128L, enTPM_STATUS_CODE.TPM_STATUS_INVALID_CMDLINE_OPTION },
                { 256L, enTPM_STATUS_CODE.TPM_STATUS_NO_BIOS_SUPPORT },
                { 257L, enTPM_STATUS_CODE.TPM_STATUS_NO_TPM_BIN_FILE },
                { 258L, enTPM_STATUS_CODE.TPM_STATUS_CREATE_PARTITION_FAILED },
                { 259L, enTPM_STATUS_CODE.TPM_STATUS_FLASH_FAILED },
                { 260L, enTPM_STATUS_CODE.TPM_STATUS_NO_EFI_PARTITION },
                { 261L, enTPM_STATUS_CODE.TPM_STATUS_BAD_EFI_PARTITION },
                { 262L, enTPM_STATUS_CODE.TPM_STATUS_MAX_PARTITIONS_REACHED },
                { 263L, enTPM_STATUS_CODE.TPM_STATUS_NOT_ENOUGH_SPACE },
                { 264L, enTPM_STATUS_CODE.TPM_STATUS_NO_OS_SUPPORT },
                { 265L, enTPM_STATUS_CODE.TPM_STATUS_ADMIN_IS_REQUIRED },
                { 273L, enTPM_STATUS_CODE.TPM_STATUS_CHIPSET_NOT_SUPPORTED },
                { 274L, enTPM_STATUS_CODE.TPM_STATUS_MAX_UPDATES_REACHED },
                { 275L, enTPM_STATUS_CODE.TPM_STATUS_INVALID_IMAGE_INFO },
                { 290L, enTPM_STATUS_CODE.TPM_STATUS_BITLOCKER_ENABLED },
                { 291L, enTPM_STATUS_CODE.TPM_STATUS_BITLOCKER_UNKNOWN },
                { 292L, enTPM_STATUS_CODE.TPM_STATUS_WINMAGIC_HPDE_ENABLED },
                { 293L, enTPM_STATUS_CODE.TPM_STATUS_WINMAGIC_SECUREDOC_ENABLED },
                { 296L, enTPM_STATUS_CODE.TPM_STATUS_NO_SYSTEM_INFO },
                { 305L, enTPM_STATUS_CODE.TPM_STATUS_TXT_ENABLED },
                { 306L, enTPM_STATUS_CODE.TPM_STATUS_VT_ENABLED },
                { 307L, enTPM_STATUS_CODE.TPM_STATUS_SGX_ENABLED },
                { 1602L, enTPM_STATUS_CODE.TPM_STATUS_USER_CANCELLED },
                { 3010L, enTPM_STATUS_CODE.TPM_STATUS_SUCCESS_REBOOT },
                { 3011L, enTPM_STATUS_CODE.TPM_STATUS_SUCCESS_ROLLBACK },
                { 3012L, enTPM_STATUS_CODE.TPM_STATUS_FAILED_ROLLBACK },
                // The tool's exit code arrives as a signed int, so this code is keyed by its int value.
                { unchecked((int)3760808089L), enTPM_STATUS_CODE.TPM_STATUS_CANNOT_FIND_FIRMWARE_IMAGE },
                { -104L, enTPM_STATUS_CODE.TPM_STATUS_MISSING_TPM_CONFIG },
                { -105L, enTPM_STATUS_CODE.TPM_STATUS_UNSIGNED_TPM_CONFIG },
                { -106L, enTPM_STATUS_CODE.TPM_STATUS_UNSIGNED_TPM_FIRMWARE },
                { -107L, enTPM_STATUS_CODE.TPM_STATUS_INVALID_TARGET_VERSION },
            }
            .TryGetValue(iStatusCode, out eStatusCode);

            // TryGetValue leaves the enum's default value on a miss, so it is replaced by
            // UNKNOWN_ERROR explicitly.
            if (!bStatus)
            {
                State.logger.verbose("Unknows status code ({0}). Returning enTPM_STATUS_CODE.TPM_STATUS_UNKNOWN_ERROR. Consider adding an explicit mapping.", iStatusCode);
                eStatusCode = enTPM_STATUS_CODE.TPM_STATUS_UNKNOWN_ERROR;
            }

            return eStatusCode;
        }

        /// <summary>
        /// Looks up the text for the Info field of an UpdateTPMFirmware response. A status without
        /// an entry gets "Unknown status code: " plus the enum name; for example
        /// INVALID_TARGET_VERSION, from result -107, gives "Unknown status code:
        /// TPM_STATUS_INVALID_TARGET_VERSION".
        /// </summary>
        private static string GetErrorTextForTPMStatusCode(enTPM_STATUS_CODE eTPMStatusCode)
        {
            string sText;
            // The table covers the statuses set inside UpdateTPMFirmware and most codes from
            // GetTPMStatusCode, and it is rebuilt on each call like that one.
            bool bStatus = new Dictionary<enTPM_STATUS_CODE, string>
            {
                // Text blurbs for error log or SIAM exec status field, to help user understand the output of a failed firmware update.
                { enTPM_STATUS_CODE.TPM_STATUS_SUCCESS, "OK" },
                { enTPM_STATUS_CODE.TPM_STATUS_MISSING_PARAMETERS, "Missing required parameters for UpdateTPMFirmware method" },
                { enTPM_STATUS_CODE.TPM_STATUS_CURRENT_VERSION_NOT_SUPPORTED, "No update is available for current TPM version" },
                { enTPM_STATUS_CODE.TPM_STATUS_OS_NOT_SUPPORTED, "Requested TPM update is not supported on the client OS" },
                { enTPM_STATUS_CODE.TPM_STATUS_UPDATE_VERSIONS_NOT_SUPPORTED, "Requested TPM update original/new versions not supported" },
                { enTPM_STATUS_CODE.TPM_STATUS_UNKNOWN_ERROR, "Unknown error" },
                { enTPM_STATUS_CODE.TPM_STATUS_INVALID_CMDLINE_OPTION, "Invalid command-line option for TPMConfig.exe" },
                { enTPM_STATUS_CODE.TPM_STATUS_NO_BIOS_SUPPORT, "No BIOS support" },
                { enTPM_STATUS_CODE.TPM_STATUS_NO_TPM_BIN_FILE, "No TPM BIN file" },
                { enTPM_STATUS_CODE.TPM_STATUS_CREATE_PARTITION_FAILED, "Partition creation failed" },
                { enTPM_STATUS_CODE.TPM_STATUS_FLASH_FAILED, "Flash failed" },
                { enTPM_STATUS_CODE.TPM_STATUS_NO_EFI_PARTITION, "No EFI partition" },
                { enTPM_STATUS_CODE.TPM_STATUS_BAD_EFI_PARTITION, "Bad EFI partition" },
                { enTPM_STATUS_CODE.TPM_STATUS_MAX_PARTITIONS_REACHED, "Cannot create partition -- no more available" },
                { enTPM_STATUS_CODE.TPM_STATUS_NOT_ENOUGH_SPACE, "Not enough space for new partition" },
                { enTPM_STATUS_CODE.TPM_STATUS_NO_OS_SUPPORT, "OS not supported" },
                { enTPM_STATUS_CODE.TPM_STATUS_ADMIN_IS_REQUIRED, "Admin privilege is required" },
                { enTPM_STATUS_CODE.TPM_STATUS_CHIPSET_NOT_SUPPORTED, "Chipset is not supported" },
                { enTPM_STATUS_CODE.TPM_STATUS_MAX_UPDATES_REACHED, "No more TPM updates are allowed" },
                { enTPM_STATUS_CODE.TPM_STATUS_INVALID_IMAGE_INFO, "Invalid image info" },
                { enTPM_STATUS_CODE.TPM_STATUS_BITLOCKER_ENABLED, "TPM firmware update is not allowed when Bitlocker is enabled" },
                { enTPM_STATUS_CODE.TPM_STATUS_BITLOCKER_UNKNOWN, "TPM firmware update is not allowed when Bitlocker is in unknown state" },
                { enTPM_STATUS_CODE.TPM_STATUS_WINMAGIC_HPDE_ENABLED, "TPM firmware update is not allowed when WinMagic HP Drive Encryption is enabled" },
                { enTPM_STATUS_CODE.TPM_STATUS_WINMAGIC_SECUREDOC_ENABLED, "TPM firmware update is not allowed when WinMagic SecureDoc is enabled" },
                { enTPM_STATUS_CODE.TPM_STATUS_NO_SYSTEM_INFO, "No system info" },
                { enTPM_STATUS_CODE.TPM_STATUS_TXT_ENABLED, "Trusted Execution Technology (TXT) is enabled" },
                { enTPM_STATUS_CODE.TPM_STATUS_VT_ENABLED, "Virtualization Technology is enabled" },
                { enTPM_STATUS_CODE.TPM_STATUS_SGX_ENABLED, "Software Guard Extensions (SGX) is enabled" },
                { enTPM_STATUS_CODE.TPM_STATUS_CANNOT_FIND_FIRMWARE_IMAGE, "Cannot find the firmware image to switch between 1.2 and 2.0." },
                { enTPM_STATUS_CODE.TPM_STATUS_USER_CANCELLED, "User cancelled firmware update" },
                { enTPM_STATUS_CODE.TPM_STATUS_SUCCESS_REBOOT, "Success - reboot required" },
                { enTPM_STATUS_CODE.TPM_STATUS_SUCCESS_ROLLBACK, "Success rollback" },
                { enTPM_STATUS_CODE.TPM_STATUS_FAILED_ROLLBACK, "Rollback failed" },
                { enTPM_STATUS_CODE.TPM_STATUS_MISSING_TPM_CONFIG, "Could not find TPMConfig.exe utility.  Re-install MIK Client." },
                { enTPM_STATUS_CODE.TPM_STATUS_UNSIGNED_TPM_CONFIG, "TPMConfig.exe utility is not signed by HP.  Re-install MIK Client." },
                { enTPM_STATUS_CODE.TPM_STATUS_UNSIGNED_TPM_FIRMWARE, "TPM firmware is not signed by HP.  Re-install MIK Client." },
            }
            .TryGetValue(eTPMStatusCode, out sText);

            // On a miss TryGetValue leaves null, so a fallback text is built to keep Info
            // non-null.
            if (!bStatus)
            {
                State.logger.verbose("Unknows status code ({0}). Consider adding an explicit mapping.", eTPMStatusCode);
                sText = "Unknown status code: " + eTPMStatusCode.ToString();
            }

            return sText;
        }
    }

}
