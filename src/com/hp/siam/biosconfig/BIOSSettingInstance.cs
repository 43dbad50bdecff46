/*
 * Publishes a management class with one instance per readable alias setting, keyed by its name and
 * carrying the category and physical-presence flag of the alias entry that groups it. Instances
 * and GetInstance walk the embedded alias file and keep only items that BiosConfiguration can
 * read, so both expose the same keys. The probes return values fixed at construction, except
 * Version, which is read from the assembly file. The get task answers the item NAME with the
 * instance's key, while put and exec answer every directive with MethodNotFound. ToNativeProperty
 * reports whether the alias file holds any named item.
 */
using com.hp.dfm.bioswmi;
using com.hp.dfm.bioswmi.Models;
using com.hp.siam.contracts;
using com.hp.siam.core;
using com.hp.siam.models;
using IXVEVO.Manageability.BiosAlias;
using Serilog;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Management.Instrumentation;
using System.Reflection;

namespace com.hp.siam.biosconfig
{
    [ManagementEntity(Name = "HP_BIOSSettingInstance")]
    [ManagementQualifier("Description", Value = "IXVEVO BIOS Settings Instance Provider")]
    public class BIOSSettingInstance : SW_ManagedServiceBase, IzGenericInstanceServiceContract
    {
        /// <summary>
        /// These three fields are set only in the constructor, so an instance's state is fixed once
        /// built.
        /// </summary>
        private string _setname;
        private string _category;
        private bool _physicalPresence;

        #region Internal constants
        /// <summary>
        /// Served as Description; correlationId is served as ID and publisher as Publisher.
        /// </summary>
        internal const string name = "HP_SettingsInstanceProvider";
        internal const string correlationId = "1B02AEA3-0449-4FCD-A698-3372B0B1E61B";
        internal const string publisher = "IXVEVO Inc.";
        #endregion


        public BIOSSettingInstance(string name, string cat, bool phyreq)
        {
            _setname = name;
            _category = cat;
            _physicalPresence = phyreq;
        }

        #region Private fields

        /// <summary>
        /// Single construction point shared by Instances and GetInstance.
        /// </summary>
        private static BIOSSettingInstance make_property(string aliasname, string category, bool phyReq)
        {
            return new BIOSSettingInstance(aliasname, category,phyReq);
        }

        /// <summary>
        /// instance get
        /// </summary>
        
        [ManagementBind]
        public static BIOSSettingInstance GetInstance([ManagementName("Name")] string name)
        {
            try
            {
                // The using block disposes this BiosConfiguration on return, on throw and after
                // the final InstanceNotFoundException.
                using (BiosConfiguration bcu = new BiosConfiguration())
                {
                    CollectionOf<AliasSetting> aliasSettings = new Builder(string.Empty).FromEmbeddedAliasFile();
                    // All settings are read once before the scan, just as Instances does.
                    bcu.ReadSettings();
                    Log.Information("Alias Name {0}", aliasSettings.ToString());
                    if (aliasSettings != null)
                    {
                        foreach (AliasSetting setting in aliasSettings)
                        {
                            foreach (var item in setting.Settings)
                            {
                                try
                                {
                                    // The case-sensitive name test comes first, so ReadSetting
                                    // runs only for the matching item. A throw or a null result
                                    // lets the scan move on.
                                    if (item.Name == name && bcu.ReadSetting(item.Name) != null)
                                    {
                                        // Category and the physical-presence flag come from the
                                        // enclosing alias entry, so all items of one entry share
                                        // them.
                                        return make_property(item.Name, setting.Category, setting.PhysicalPresenceRequired);
                                    }
                                }
                                catch (Exception e)
                                {
                                    Log.Information("GetInstance: " + e.Message);
                                }                              
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Failures in creating BiosConfiguration or loading the file are logged here and
                // also end in InstanceNotFoundException.
                Log.Information("GetInstance: " + e.Message);
                Log.Information(e.StackTrace);
            }
            throw new InstanceNotFoundException();
        }

        /// <summary>
        /// The key GetInstance binds through ManagementName("Name"); both names must stay alike.
        /// </summary>
        [ManagementKey]
        [ManagementQualifier("Description", Value = "Name of the BIOS Setting")]
        public string Name
        {
            get
            {
                return _setname;
            }
        }

        [ManagementEnumerator]
        public static IEnumerable Instances()
        {
            Log.Information("Before creating the BCU object");

            // The using block spans the yields, so disposal waits until enumeration ends or the
            // caller stops early.
            using (BiosConfiguration bcu = new BiosConfiguration())
            {
                CollectionOf<AliasSetting> aliasSettings = new Builder(string.Empty).FromEmbeddedAliasFile();
                bcu.ReadSettings();
                Log.Information("Alias Name {0}", aliasSettings.ToString());
                if (aliasSettings != null)
                {
                    foreach (AliasSetting setting in aliasSettings)
                    {
                        foreach (var item in setting.Settings)
                        {
                            // An item whose ReadSetting throws is logged and skipped. The yield
                            // lies outside the try because C# forbids yield return in a try block
                            // with a catch clause.
                            try
                            {
                                bcu.ReadSetting(item.Name);
                            }
                            catch (Exception e)
                            {
                                Log.Information("Instance Exception {0}", e.Message.ToString());
                                continue;
                            }
                            {
                                // Each readable item is yielded with its entry's category and
                                // flag, in the collection's order.
                                yield return make_property(item.Name, setting.Category, setting.PhysicalPresenceRequired);
                            }
                        }
                    }
                }
            }
        }

        [ManagementProbe]
        [ManagementQualifier("Description", Value = "BIOS Category")]
        public string Category
        {
            get
            {
                return _category;
            }

        }

        /// <summary>
        /// Nothing in this class assigns Label, so it reports null unless code in the same assembly
        /// sets it through the internal setter.
        /// </summary>
        [ManagementProbe]
        [ManagementQualifier("Description", Value = "BIOS Label")]
        public string Label { get; internal set; }



        [ManagementProbe]
        [ManagementQualifier("Description", Value = "BIOS Physical Presence Required")]
        public bool PhysicalPresenceRequired
        {
            get { return _physicalPresence; }
        }

        [ManagementProbe]
        [ManagementQualifier("Description", Value = "Provider description")]
        public override string Description { get { return name; } }

        [ManagementProbe]
        [ManagementQualifier("Description", Value = "provider id")]
        public override string ID
        {
            get { return correlationId; }
        }

        [ManagementProbe]
        [ManagementQualifier("Description", Value = "Publisher name")]
        public override string Publisher { get { return publisher; } }

        [ManagementProbe]
        [ManagementQualifier("Description", Value = "Provider version")]
        public string Version
        {
            // The product version is read from the executing assembly's file on each query.
            get { return FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).ProductVersion; }
        }

        [ManagementTask]
        public int ToNativeProperty(out int sResult)
        {
            // sResult starts at 1 and drops to 0 once any alias item has a name other than the
            // empty string. The same value is also returned. For example, a file whose only items
            // have empty names gives 1, and a null name counts as non-empty.
            sResult = 1;
            var aliasSettings = new Builder(string.Empty).FromEmbeddedAliasFile();
            foreach (AliasSetting setting in aliasSettings)
            {
                foreach (var item in setting.Settings)
                {
                    if (item.Name != string.Empty)
                    {
                        sResult = 0;
                    }
                }
            }
            return sResult;
        } 
        #endregion 

        #region IZGenericInstanceServiceContract Implementation
        [ManagementTask]
        public int get(string xmlDocument, out string xmlResponse)
        {
            Log.Information("Received I0 - get");

            List<SiamDirective> directives;
            int returnCode;
            // A false result means Common has already set xmlResponse and returnCode, so the task
            // returns them unchanged.
            if (Common.DecodeRequestDirectives(xmlDocument, out xmlResponse, out directives, out returnCode, SiamRequestDirectiveType.GET) == false)
                return returnCode;

            SiamGetResponse response = new SiamGetResponse()
            {
                responses = new List<SiamGetItemResponse>()
            };
            
            foreach (SiamDirective directive in directives)
            {
                var operation = (SiamGet)directive;
                // Unlike put and exec, get sends each directive through EvaluateGetOperation,
                // which can succeed.
                response.responses.Add(EvaluateGetOperation(operation));
            }
            return (int)response.toXml(DocumentDispositionCode.OK, out xmlResponse);
        }

        [ManagementTask]
        public int put(string xmlDocument, out string xmlResponse)
        {
            Log.Information("Received I0 - put");

            List<SiamDirective> directives;
            int returnCode;
            if (Common.DecodeRequestDirectives(xmlDocument, out xmlResponse, out directives, out returnCode, SiamRequestDirectiveType.PUT) == false)
                return returnCode;

            SiamPutResponse response = new SiamPutResponse
            {
                responses = new List<SiamPutItemResponse>()
            };

            // Every PUT directive receives the same MethodNotFound failure through Common.
            var dispositionCode = ItemDispositionCode.MethodNotFound;
            foreach (SiamDirective directive in directives)
            { 
                var operation = (SiamPut)directive;
                response.responses.Add(Common.CreateSiamPutFailedResponse(operation, dispositionCode));
                }

            return (int)response.toXml(DocumentDispositionCode.OK, out xmlResponse);
        }

        [ManagementTask]
        public int exec(string xmlDocument, out string xmlResponse)
        {
            Log.Information("Received I0 - exec");

            List<SiamDirective> directives;
            int returnCode;
            if (Common.DecodeRequestDirectives(xmlDocument, out xmlResponse, out directives, out returnCode, SiamRequestDirectiveType.EXEC) == false)
                return returnCode;

            SiamExecResponse response = new SiamExecResponse
            {
                responses = new List<SiamExecResponseMethodItem>(),
            };

            // Every EXEC directive receives the same MethodNotFound failure, in directive order.
            var dispositionCode = ItemDispositionCode.MethodNotFound;
            foreach (SiamDirective directive in directives)
            {
                var operation = (SiamExec)directive;
                response.responses.Add(Common.CreateSiamExecFailedResponse(operation, dispositionCode));
            }
            return (int)response.toXml(DocumentDispositionCode.OK, out xmlResponse);
        }
        #endregion

        #region ManageBleSettingsCommands
        private SiamGetItemResponse EvaluateGetOperation(SiamGet operation)
            {
                 // The name is upper-cased before the comparison, so NAME, Name and name all match
                 // and return _setname as a string with Success. Any other name gets
                 // MethodNotFound through Common.
                 var cmpName = operation.Name.ToUpper();
                if (cmpName == "NAME")
                {
                    return new SiamGetItemResponse()
                    {
                        Code = (int)ItemDispositionCode.Success,
                        Name = operation.Name,
                        Value =_setname ,
                        InterpretAs = "string",
                        Info = SiamDirective.ItemDispositionCodeDictionary[ItemDispositionCode.Success]
                    };
                }
                else
                {
                    Log.Information("Get item not recognized: " + operation.Name);
                    return Common.CreateSiamGetFailedResponse(operation, ItemDispositionCode.MethodNotFound);
                }

            } 
        #endregion

    }

}
