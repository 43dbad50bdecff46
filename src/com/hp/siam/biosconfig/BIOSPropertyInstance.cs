/*
 * Publishes a management class with one instance per alias setting that the BIOS configuration
 * layer can read, keyed by the setting's name and carrying the Min and Max from the alias file.
 * Instances and GetInstance both walk the embedded alias file and keep an item only when
 * BiosConfiguration.ReadSetting succeeds for it; GetInstance also requires a non-null result. The
 * Value, Min, Max and HasValue probes each read the live setting again through a BiosConfiguration
 * owned by the instance, and they choose their answer by the setting's type. Set forwards to
 * SetSetupPassword. The get, put and exec tasks decode their request through Common and answer
 * every directive with MethodNotFound.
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

    [ManagementEntity(Name = "HP_BIOSPropertyInstance")]
    [ManagementQualifier("Description", Value = "IXVEVO BIOS Settings Property Instance Provider")]
    public class BIOSPropertyInstance : SW_ManagedServiceBase, IzGenericInstanceServiceContract
    {
        #region Constructors and Destructors

        /// <summary>
        /// Stores the label key and the alias bounds. Min and Max show the bounds only for numeric,
        /// password and date settings.
        /// </summary>
        public BIOSPropertyInstance(string name, uint propMinValue, uint propMaxValue)
        {
            sLableName = name;
            _minValue = propMinValue;
            _maxValue = propMaxValue;
        }

        #endregion
     

        #region Internal & Private Methods

        #region Internal constants

        /// <summary>
        /// Served as Description; correlationId is served as ID and publisher as Publisher, so all
        /// instances report the same three values.
        /// </summary>
        internal const string name = "HP_BIOSPropertyInstanceProvider";
        internal const string correlationId = "E4FB7062-47A5-47A1-B140-59D9EA2DFFF0";
        internal const string publisher = "IXVEVO Inc.";

        #endregion

        /// <summary>
        /// Single construction point shared by Instances and GetInstance.
        /// </summary>
        private static BIOSPropertyInstance make_property(string name, uint minValue, uint maxValue)
        {
            return new BIOSPropertyInstance(name, minValue, maxValue);
        }

        #endregion

        #region Private fields

        /// <summary>
        /// Bounds converted from the alias item when the instance is built.
        /// </summary>
        private uint _minValue;
        private uint _maxValue;
        /// <summary>
        /// Nothing in this class assigns this field, so it stays false; HasValue returns it for
        /// types outside the five it names.
        /// </summary>
        private bool _hasValue;
        string sLableName = "";
        /// <summary>
        /// The field starts as an empty string, not null. Only the Value setter can make it null,
        /// and that switches which branch the getter takes.
        /// </summary>
        string _value = string.Empty;
        /// <summary>
        /// Each instance creates its own BiosConfiguration, and every probe below reads through it.
        /// </summary>
        BiosConfiguration biosconfSettings = new BiosConfiguration();
        #endregion

        #region Public Features

        [ManagementEnumerator]
        public static IEnumerable Instances()
        {
            Log.Information("Before creating the BCU object");

            // The using block spans the yields, so this BiosConfiguration is disposed when
            // enumeration ends or when the caller stops early.
            using (BiosConfiguration bcu = new BiosConfiguration())
            {
                CollectionOf<AliasSetting> aliasSettings = new Builder(string.Empty).FromEmbeddedAliasFile();
                // All settings are read once before the per-item reads below.
                bcu.ReadSettings();
                Log.Information("Alias Name {0}", aliasSettings.ToString());
                if (aliasSettings != null)
                {
                    foreach (AliasSetting setting in aliasSettings)
                    {
                        // An alias entry groups several settings, and each item inside it is a
                        // candidate instance.
                        foreach (var item in setting.Settings)
                        {
                            // A setting whose ReadSetting throws is logged and skipped, so only
                            // settings this machine can read are yielded. The yield sits outside
                            // the try because C# forbids yield return inside a try block that has
                            // a catch clause.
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
                                // Convert.ToUInt32 runs outside the catch, so a negative or
                                // unparsable bound throws out of the enumeration instead of
                                // skipping the item.
                                yield return make_property(item.Name, Convert.ToUInt32(item.Min), Convert.ToUInt32(item.Max));
                            }
                        }
                    }
                }
            }
        }

        [ManagementProbe]
        [ManagementQualifier("Description", Value = "Provider version")]
        public string Version
        {
            // The product version is read from the executing assembly's file on each query.
            get { return FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).ProductVersion; }
        }

        [ManagementProbe]
        [ManagementQualifier("Description", Value = "Provider description")]
        public override string Description { get { return name; } }

        [ManagementProbe]
        [ManagementQualifier("Description", Value = "BIOS Setting Value")]
        public string Value
        {
            get
            {
                // The setting is read again on every query, but only its type is used; the
                // returned text comes from _value.
                var setting = biosconfSettings.ReadSetting(sLableName);
                // A password setting shows **** whenever _value is non-null, including the initial
                // empty string. For example, a fresh instance for a password setting reports ****.
                if (_value != null && setting.Type == BiosSettingType.Password)
                {
                    return "****";
                }
                else if (_value == null)
                {
                    // With _value null, password and date settings give an empty string, while
                    // numeric, time and ordered-list settings give "Invalid Argument".
                    if (setting.Type == BiosSettingType.Password || setting.Type == BiosSettingType.Date)
                    {
                        return string.Empty;
                    }
                    else if (setting.Type == BiosSettingType.Numeric || setting.Type == BiosSettingType.Time || setting.Type == BiosSettingType.OrderedList)
                    {
                        return "Invalid Argument";
                    }
                    else
                    {
                        // _value is null on this path, so every other type reports null.
                        return _value;
                    }
                }
                else
                {
                    return _value;
                }
            }
            set
            {
                // The branch follows the type of the live setting, whose current value is stored;
                // any other type stores null.
                var setting = biosconfSettings.ReadSetting(sLableName);
                if (setting.Type.Equals(BiosSettingType.Numeric))
                {
                    BiosNumericSetting o = setting as BiosNumericSetting;
                    _value = o.Value.ToString();
                }
                else if (setting.Type.Equals(BiosSettingType.Time))
                {
                    // Time settings are read as BiosEnumerationSetting, and the ToString of their
                    // Value is stored.
                    BiosEnumerationSetting o = setting as BiosEnumerationSetting;
                    _value = o.Value.ToString();
                }
                else if (setting.Type.Equals(BiosSettingType.OrderedList))
                {
                    BiosOrderedListSetting o = setting as BiosOrderedListSetting;
                    // Ordered lists are flattened with commas; for example, items A, B and C are
                    // stored as "A,B,C".
                    _value = string.Join(",", o.Value);
                }
                else
                {
                    // Storing null sends the getter into its null branch. For example, a password
                    // setting then shows an empty string instead of ****.
                    _value = null;
                }
            }
        }

        [ManagementProbe]
        [ManagementQualifier("Description", Value = "Minimum Value")]
        public uint Min
        {
            get
            {
                var setting = biosconfSettings.ReadSetting(sLableName);
                // Bounds are reported only for numeric, password and date settings, and every
                // other type gives 0. For example, an ordered list with alias bounds 1 and 10
                // still shows Min 0.
                if (setting.Type == BiosSettingType.Numeric || setting.Type == BiosSettingType.Password || setting.Type == BiosSettingType.Date)
                {
                    return _minValue;
                }
                else
                    return 0;
            }
        }

        [ManagementProbe]
        [ManagementQualifier("Description", Value = "Maximum Value")]
        public uint Max
        {
            get
            {
                var setting = biosconfSettings.ReadSetting(sLableName);
                // Uses the same type test as Min, so Max shows 0 whenever Min does.
                if (setting.Type == BiosSettingType.Numeric || setting.Type == BiosSettingType.Password || setting.Type == BiosSettingType.Date)
                {
                    return _maxValue;
                }
                else
                    return 0;
            }
        }

        [ManagementProbe]
        [ManagementQualifier("Description", Value = "Has Value")]
        public bool HasValue
        {
            get
            {
                var setting = biosconfSettings.ReadSetting(sLableName);
                // Ordered-list, numeric and time settings report false. Password and date settings
                // report true, and any other type returns _hasValue.
                if (setting.Type == BiosSettingType.OrderedList || setting.Type == BiosSettingType.Numeric ||
                    setting.Type == BiosSettingType.Time)
                {
                    return false;
                }
                if (setting.Type == BiosSettingType.Password || setting.Type == BiosSettingType.Date)
                {
                    return true;
                }
                else
                {
                    return _hasValue;
                }
            }
        }
        [ManagementProbe]
        [ManagementQualifier("Description", Value = "Publisher name")]
        public override string Publisher { get { return publisher; } }

		/// <summary>
		/// Returns the alias item whose name is the settingsLable key and reads as non-null. An
		/// InstanceNotFoundException is thrown when no such item reads.
		/// </summary>
		[ManagementBind]
		public static BIOSPropertyInstance GetInstance([ManagementName("SettingsLable")] string settingsLable)
		{
			try
			{
				// This BiosConfiguration is separate from the one the returned instance creates,
				// and it is disposed on return or throw.
				using (BiosConfiguration bcu = new BiosConfiguration())
				{
					CollectionOf<AliasSetting> aliasSettings = new Builder(string.Empty).FromEmbeddedAliasFile();

					if (aliasSettings != null)
					{
						foreach (AliasSetting setting in aliasSettings)
						{
							foreach (var item in setting.Settings)
							{
                                try
                                {
                                    // The name test comes first, so ReadSetting runs only for the
                                    // matching item. A null result lets the scan continue.
                                    if(item.Name == settingsLable && bcu.ReadSetting(item.Name) != null)
                                    {
                                        // The bound conversion sits inside the inner try, so a
                                        // bound that fails to convert is logged and the scan moves
                                        // on, unlike in Instances.
                                        return make_property(item.Name, Convert.ToUInt32(item.Min), Convert.ToUInt32(item.Max));
                                    }
                                }
                                catch (Exception e)
                                {
                                    // A failure for one item is logged without a stack trace, and
                                    // the loop continues with the next item.
                                    Log.Information("GetInstance: " +e.Message);
                                }                              
                            }
						}
					}
				}
			}
			catch (Exception e)
			{
				// Failures in creating BiosConfiguration or loading the alias file land here, and
				// they also end in InstanceNotFoundException.
				Log.Information("GetInstance: " + e.Message);
				Log.Information(e.StackTrace);
			}
			throw new InstanceNotFoundException();
		}

		/// <summary>
		/// GetInstance's parameter refers to this key through ManagementName("SettingsLable"), so
		/// the two names must stay spelled alike.
		/// </summary>
		[ManagementKey]
        [ManagementQualifier("Description", Value = "IXVEVO BIOS Lable")]
        public string SettingsLable
        {
            get
            {
                return sLableName;
            }
        }

        [ManagementProbe]
        [ManagementQualifier("Description", Value = "provider id")]
        public override string ID
        {
            get { return correlationId; }
        }

		/// <summary>
		/// This calls SetSetupPassword with the new value and the current password (empty by
		/// default). The result is the task's return code. The instance's own label
		/// plays no part.
		/// </summary>
		[ManagementTask]
		public uint Set(string value, string existvalue = "")
		{
			// The returned uint is passed straight back as the task result, with no logging or
			// mapping.
			return biosconfSettings.SetSetupPassword(value, existvalue);
		}

		#endregion
		#region IZGenericInstanceServiceContract Implementation

		[ManagementTask]
		public int get(string xmlDocument, out string xmlResponse)
		{
			Log.Information("Received I0 - get");

			List<SiamDirective> directives;
			int returnCode;
			// A false result means Common has already set both xmlResponse and returnCode, so the
			// task returns them unchanged.
			if (Common.DecodeRequestDirectives(xmlDocument, out xmlResponse, out directives, out returnCode, SiamRequestDirectiveType.GET) == false)
				return returnCode;
			SiamGetResponse response = new SiamGetResponse()
			{
				responses = new List<SiamGetItemResponse>()
			};

			// Every GET directive receives the same MethodNotFound failure through Common; no
			// property is looked up by name.
			var dispositionCode = ItemDispositionCode.MethodNotFound;
			foreach (SiamDirective directive in directives)
			{
				var operation = (SiamGet)directive;
				response.responses.Add(Common.CreateSiamGetFailedResponse(operation, dispositionCode));
			}
			return (int)response.toXml(DocumentDispositionCode.OK, out xmlResponse);
		}

		[ManagementTask]
		public int put(string xmlDocument, out string xmlResponse)
		{
			Log.Information("Received I0 - put");

			List<SiamDirective> directives;
			int returnCode;
			// Same early return as get, for PUT directives.
			if (Common.DecodeRequestDirectives(xmlDocument, out xmlResponse, out directives, out returnCode, SiamRequestDirectiveType.PUT) == false)
				return returnCode;
			SiamPutResponse response = new SiamPutResponse
			{ responses = new List<SiamPutItemResponse>(),};

			// Every put is refused the same way; the Value setter is not reached from here.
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
			// Same early return, for EXEC directives.
			if (Common.DecodeRequestDirectives(xmlDocument, out xmlResponse, out directives, out returnCode, SiamRequestDirectiveType.EXEC) == false)
				return returnCode;
			SiamExecResponse response = new SiamExecResponse
			{
				responses = new List<SiamExecResponseMethodItem>()
			};

			// Every exec directive is answered with MethodNotFound through Common, in directive
			// order.
			var dispositionCode = ItemDispositionCode.MethodNotFound;
			foreach (SiamDirective directive in directives)
			{
				var operation = (SiamExec)directive;
				response.responses.Add(Common.CreateSiamExecFailedResponse(operation, dispositionCode));
			}

			return (int)response.toXml(DocumentDispositionCode.OK, out xmlResponse);
		}

		#endregion

	}

}
