/*
 * Exposes a singleton management object whose read-only properties and two static tasks report and
 * change the state of the P21 firmware feature. Property reads go straight to HepCore.Instance.
 * The get and exec tasks take an XML request, let DocumentParser split it into directives, route
 * each one through EvaluateGetOperation or EvaluateExecOperation, and serialize the collected item
 * results back to XML. The constructor registers the provider with State once per process, and
 * because it reads Version, the first construction also creates the HepCore singleton and its
 * first firmware query. Every member shares that one HepCore instance and its cached firmware
 * snapshot.
 */
using ixvevo.OBVIZA.HEP.Bios;
using ixvevo.OBVIZA.HEP.WmiBios;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Management.Instrumentation;
using com.hp.siam;
using com.hp.siam.core;
using com.hp.siam.contracts;
using com.hp.siam.models;
using ixvevo.OBVIZA.HEP.Logger;
using System.Diagnostics;
using System.Reflection;

namespace com.hp.dfm.blackjack.provider.core
{
    /// <summary>
    /// Singleton = true means management clients see one instance with no key; the ManagementBind
    /// constructor builds it and the probe properties are read on each query.
    /// </summary>
    [ManagementEntity(Name = "SW_HPHepCore", Singleton = true)]
    [ManagementQualifier("Description", Value = "Provider for HP HEP Core features")]
    public sealed class CoreFeatures : SW_ManagedServiceBase, IzGenericSingletonServiceContract
    {
        /// <summary>
        /// Identity strings returned by the Publisher and Description probes and by the matching
        /// get items; name also serves as the "DESCRIPTION" item value.
        /// </summary>
        internal static string name = "HP HEP Core Provider";
        internal static string publisher = "HP Inc";
        /// <summary>
        /// Read once when the type is initialized, from the file version resource of the assembly
        /// holding this class; ProviderVersion and the "PROVIDERVERSION" get item both return it.
        /// </summary>
        internal static string version = System.Diagnostics.FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).FileVersion;
        internal const string identifier = "HEP-Core-provider";
        /// <summary>
        /// Fixed value returned by the ID probe and the "ID" get item, and passed to
        /// State.Register.
        /// </summary>
        internal const string correlationId = "a8632e7e-2c66-4922-aac8-59b10d40418f";

        /// <summary>
        /// Runs each time the management infrastructure binds the singleton; registration happens
        /// only on a run where State.IsRegistered is still false.
        /// </summary>
        [ManagementBind]
        public CoreFeatures() : base()
        {
            this.ID = correlationId;

            System.Reflection.Assembly _iAssembly = System.Reflection.Assembly.GetExecutingAssembly();
            if (!State.IsRegistered)
            {
                // Reading Version here touches HepCore.Instance, so the firmware state is queried
                // before registration; any exception from that first query propagates out of this
                // constructor.
                State.Register(identifier, name, Version, publisher, correlationId, _iAssembly.GetType().GUID);
            }
        }

        [ManagementProbe]
        [ManagementQualifier("Description", Value = "Publisher name")]
        public override string Publisher { get { return publisher; } }

        [ManagementProbe]
        [ManagementQualifier("Description", Value = "Provider description")]
        public override string Description { get { return name; } }

        [ManagementProbe]
        [ManagementQualifier("Description", Value = "Provider ID")]
        public override string ID { get { return CoreFeatures.correlationId; } }

        [ManagementProbe]
        [ManagementQualifier("Description", Value = "Provider version")]
        public string ProviderVersion { get { return version; } }

        /// <summary>
        /// Unlike the other firmware probes this one does not refresh: it formats the snapshot left
        /// by the last GetP21State call inside HepCore.
        /// </summary>
        [ManagementProbe]
        [ManagementQualifier("Description", Value = "HEP Core version")]
        public string Version { get { return HepCore.Instance.P21Version; } }

        /// <summary>
        /// Each read queries the firmware again, so two reads of Provisioned, Features or Counter
        /// can return different values.
        /// </summary>
        [ManagementProbe]
        [ManagementQualifier("Description", Value = "HEP Core State")]
        public Int32 Provisioned { get { return HepCore.Instance.P21Provisioned; } }

        [ManagementProbe]
        [ManagementQualifier("Description", Value = "HEP Features")]
        public string Features { get { return HepCore.Instance.P21Features; } }

        [ManagementProbe]
        [ManagementQualifier("Description", Value = "HEP Counter")]
        public Int32 Counter { get { return HepCore.Instance.P21Counter; } }

        /// <summary>
        /// Returns a DocumentDispositionCode as an int. On any request-level failure it leaves
        /// xmlResponse empty and evaluates no directive. Item-level problems such as unknown names
        /// don't fail the call; they appear as per-item codes inside the response.
        /// </summary>
        [ManagementTask]
        public static Int32 get(string xmlDocument, out string xmlResponse)
        {
            State.logger.verbose("Received get: " + xmlDocument);
            DocumentParser parser = new DocumentParser();

            State.logger.verbose("Received GET document: ", xmlDocument);
            List<SiamDirective> workableDirectives;
            Boolean rollbackRequested = false;
            // The parser fills workableDirectives and rollbackRequested; both are only used after
            // it returns OK, which is why this check comes first.
            DocumentDispositionCode dispCode = parser.DecodeRequestDirectives(xmlDocument, out workableDirectives, out rollbackRequested, SiamRequestDirectiveType.GET);
            if (dispCode != DocumentDispositionCode.OK)
            {
                State.logger.verbose("getRequestDirective failed to process input");
                xmlResponse = "";
                return ((int)dispCode);
            }

            // rollback/reversal not applicable for get operations
            if (rollbackRequested)
            {
                State.logger.verbose("Rollback not supported on a get operation");
                xmlResponse = "";
                return ((int)DocumentDispositionCode.INVALID_ROLLBACK_GET);
            }

            SiamGetResponse response = new SiamGetResponse();
            response.responses = new List<SiamGetItemResponse>();
            State.logger.verbose("Found {0} directives", workableDirectives.Count);
            // The foreach casts each directive to SiamGet, so any other directive type in the list
            // throws InvalidCastException. Items are evaluated in request order, and the response
            // keeps that order.
            foreach (SiamGet s_get in workableDirectives)
            {
                State.logger.verbose("Adding directive {0}", s_get.Name);
                response.responses.Add(EvaluateGetOperation(s_get));
            }

            // return response document
            dispCode = response.toXml(DocumentDispositionCode.OK, out xmlResponse);
            return ((int)dispCode);
        }

        /// <summary>
        /// Handles an EXEC request the same way get handles a GET request, but each directive runs
        /// a firmware command. An exception from a command, such as bad base64 parameters, is not
        /// caught here and ends the whole call with no response. Firmware changes made by earlier
        /// directives stay in place.
        /// </summary>
        [ManagementTask]
        public static Int32 exec(string xmlDocument, out string xmlResponse)
        {
            State.logger.verbose("Received exec: " + xmlDocument);
            DocumentParser parser = new DocumentParser();
            List<SiamDirective> workableDirectives;
            Boolean rollbackRequested = false;
            DocumentDispositionCode dispCode = parser.DecodeRequestDirectives(xmlDocument, out workableDirectives, out rollbackRequested, SiamRequestDirectiveType.EXEC);
            if (dispCode != DocumentDispositionCode.OK)
            {
                State.logger.verbose("execRequestDirectives failed to process input");
                xmlResponse = "";
                return ((int)dispCode);
            }

            // Populate the exec response document
            State.logger.verbose("Building response");
            // The response object is created before the rollback check; a rollback request still
            // returns an empty xmlResponse and the same INVALID_ROLLBACK_GET code that get uses.
            SiamExecResponse response = new SiamExecResponse();
            response.responses = new List<SiamExecResponseMethodItem>();

            if (rollbackRequested)
            {
                State.logger.verbose("Rollback not supported");
                xmlResponse = "";
                return ((int)DocumentDispositionCode.INVALID_ROLLBACK_GET);
            }

            State.logger.verbose("Found {0} directives in exec() call", workableDirectives.Count);
            // Directives run one after another in request order; a failed command does not stop
            // later ones, since each result is only recorded in its own item.
            foreach (SiamExec s_exec in workableDirectives)
            {
                State.logger.verbose("Adding: " + s_exec.Method);
                response.responses.Add(EvaluateExecOperation(s_exec));
            }

            // return response document
            dispCode = response.toXml(DocumentDispositionCode.OK, out xmlResponse);
            return ((int)dispCode);
        }

        /// <summary>
        /// Maps a requested property name to a response item. Matching ignores case because the
        /// name is upper-cased, while the item echoes the name exactly as sent. PROVISIONED,
        /// FEATURES and COUNTER trigger a fresh firmware read, VERSION uses the cached snapshot,
        /// and ID, PROVIDERVERSION and DESCRIPTION come from this class's own fields.
        /// </summary>
        private static SiamGetItemResponse EvaluateGetOperation(SiamGet operation)
        {
            State.logger.verbose("Get item : " + operation.Name);
            switch (operation.Name.ToUpper())
            {

                case "PROVISIONED":
                    {
                        // InterpretAs tells the client how to read Value, which is always sent as
                        // a string; here Value is the provisioning state's integer value in text
                        // form.
                        return new SiamGetItemResponse
                        {
                            Code = (Int32)ItemDispositionCode.OK,
                            Name = operation.Name,
                            Value = HepCore.Instance.P21Provisioned.ToString(),
                            InterpretAs = "int",
                            Info = SiamDirective.ItemDispositionCodeDictionary[ItemDispositionCode.OK]
                        };
                    }
                case "VERSION":
                    {
                        return new SiamGetItemResponse
                        {
                            Code = (Int32)ItemDispositionCode.OK,
                            Name = operation.Name,
                            Value = HepCore.Instance.P21Version,
                            InterpretAs = "string",
                            Info = SiamDirective.ItemDispositionCodeDictionary[ItemDispositionCode.OK]
                        };
                    }
                // Value has the form "hep:true,cpr:false", built by HepCore.P21Features from bits
                // 0 and 1 of the first capability byte.
                case "FEATURES":    // P21 Capabilities
                    {
                        return new SiamGetItemResponse
                        {
                            Code = (Int32)ItemDispositionCode.OK,
                            Name = operation.Name,
                            Value = HepCore.Instance.P21Features,
                            InterpretAs = "string",
                            Info = SiamDirective.ItemDispositionCodeDictionary[ItemDispositionCode.OK]
                        };
                    }
                case "COUNTER":
                    {
                        return new SiamGetItemResponse
                        {
                            Code = (Int32)ItemDispositionCode.OK,
                            Name = operation.Name,
                            Value = HepCore.Instance.P21Counter.ToString(),
                            InterpretAs = "int",
                            Info = SiamDirective.ItemDispositionCodeDictionary[ItemDispositionCode.OK]
                        };
                    }
                case "ID":
                    {
                        return new SiamGetItemResponse
                        {
                            Code = (Int32)ItemDispositionCode.OK,
                            Name = operation.Name,
                            Value = CoreFeatures.correlationId,
                            InterpretAs = "string",
                            Info = SiamDirective.ItemDispositionCodeDictionary[ItemDispositionCode.OK]
                        };
                    }
                case "PROVIDERVERSION":
                    {
                        return new SiamGetItemResponse
                        {
                            Code = (Int32)ItemDispositionCode.OK,
                            Name = operation.Name,
                            Value = CoreFeatures.version,
                            InterpretAs = "string",
                            Info = SiamDirective.ItemDispositionCodeDictionary[ItemDispositionCode.OK]
                        };
                    }
                case "DESCRIPTION":
                    {
                        return new SiamGetItemResponse
                        {
                            Code = (Int32)ItemDispositionCode.OK,
                            Name = operation.Name,
                            Value = CoreFeatures.name,
                            InterpretAs = "string",
                            Info = SiamDirective.ItemDispositionCodeDictionary[ItemDispositionCode.OK]
                        };
                    }
                default:
                    // An unknown name produces an INVALID_PROPERTY item with an empty Value and no
                    // InterpretAs, and the rest of the request still proceeds.
                    State.logger.verbose("Get item not recognized: " + operation.Name);
                    return new SiamGetItemResponse
                    {
                        Code = (Int32)ItemDispositionCode.INVALID_PROPERTY,
                        Name = operation.Name,
                        Value = "",
                        Info = SiamDirective.ItemDispositionCodeDictionary[ItemDispositionCode.INVALID_PROPERTY]
                    };
            }
        }

        /// <summary>
        /// Runs one exec directive chosen by its lower-cased method name and turns the firmware's
        /// BiosReturnCode into a response item; an unknown method returns UNKNOWN_METHOD without
        /// touching the firmware.
        /// </summary>
        private static SiamExecResponseMethodItem EvaluateExecOperation(SiamExec operation)
        {
            State.logger.information("Exec Operation {0}", operation.Method);

            ItemDispositionCode dispCode = ItemDispositionCode.OK;
            BiosReturnCode biosReturnCode = BiosReturnCode.Success;

            switch (operation.Method.ToLower())
            {
                case "set-blackjack-initial-provision":

                    State.logger.information("Exec Operation {0}", operation.Method.ToUpper());

                    biosReturnCode = HepCore.Instance.InitP21( operation.Parameters );
                    State.logger.information("Exec Operation {0}.  Return Code: {1}", operation.Method.ToUpper(), biosReturnCode);

                    // The cast to UInt32 makes every nonzero value count, even one that would be
                    // negative as a signed number. A return of 0 gives OK and a return of 5 gives
                    // MISMATCHED_ARGUMENT_TYPES, so Info carries that one text whatever the
                    // failure was.
                    dispCode = ((UInt32)biosReturnCode > 0) ? ItemDispositionCode.MISMATCHED_ARGUMENT_TYPES : ItemDispositionCode.OK;

                    State.logger.information("Exec Operation {0}.  Info: {1}", operation.Method.ToUpper(), SiamDirective.ItemDispositionCodeDictionary[dispCode]);
                    break;

                case "set-blackjack-update-provision":
                    biosReturnCode  = HepCore.Instance.UpdateP21Provision( operation.Parameters );
                    dispCode        = ((UInt32)biosReturnCode > 0) ? ItemDispositionCode.MISMATCHED_ARGUMENT_TYPES : ItemDispositionCode.OK;
                    break;

                case "set-blackjack-deprovision":
                    // Deprovisioning goes through the same firmware key-update call as
                    // update-provision; see HepCore.DeProvisionP21.
                    biosReturnCode  = HepCore.Instance.DeProvisionP21( operation.Parameters );
                    dispCode        = ((UInt32)biosReturnCode > 0) ? ItemDispositionCode.MISMATCHED_ARGUMENT_TYPES : ItemDispositionCode.OK;
                    break;

                default:
                    return new SiamExecResponseMethodItem
                    {
                        Code = (Int32)ItemDispositionCode.UNKNOWN_METHOD,
                        Method = operation.Method,
                        Info = SiamDirective.ItemDispositionCodeDictionary[ItemDispositionCode.UNKNOWN_METHOD]
                    };
            }

            // Code holds the raw BiosReturnCode rather than dispCode, so clients see the exact
            // firmware result while Info gives the mapped text.
            return new SiamExecResponseMethodItem
            {
                Code    = (Int32)biosReturnCode,
                Method  = operation.Method,
                Info    = SiamDirective.ItemDispositionCodeDictionary[dispCode]
            };
        }
    }
}
