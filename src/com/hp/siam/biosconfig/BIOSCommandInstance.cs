/*
 * Publishes a management class whose instances correspond one to one with the entries of the
 * embedded alias file, each keyed by the entry's name. Instances enumerates that file, and
 * GetInstance binds a key by scanning the same file, so both see the same set of names. The get,
 * put and exec tasks each decode an XML request of their own directive type and refuse any request
 * marked for rollback. They answer every decoded directive with a MethodNotFound item and
 * serialize the response with an OK document code. Execute returns 1 without reading its
 * arguments.
 */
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
	/// <summary>
	/// The entity name and description qualifiers are what management clients see as the class name
	/// and its description, so changing them changes the class that clients query.
	/// </summary>
	[ManagementEntity(Name = "HP_BIOSCommandInstance")]
	[ManagementQualifier("Description", Value = "IXVEVO BIOS Settings Command Instance provider")]
	public class BIOSCommandInstance : SW_ManagedServiceBase, IzGenericInstanceServiceContract
	{
		/// <summary>
		/// The key is the only per-instance state and is stored as given; nothing here checks that
		/// the name exists in the alias file.
		/// </summary>
		public BIOSCommandInstance(string name)
		{
			_settingsProperty = name;
		}

		#region Internal constants
		/// <summary>
		/// All instances report the same three values: this one is served as Description,
		/// correlationId as ID and publisher as Publisher.
		/// </summary>
		internal const string name = "HP_BIOSCommandInstanceProvider";
		internal const string correlationId = "F0F766FA-9FCF-4EB4-AB74-0B0DF8DEB710";
		internal const string publisher = "IXVEVO Inc.";
		#endregion

		/// <summary>
		/// Single construction point shared by Instances and GetInstance.
		/// </summary>
		private static BIOSCommandInstance make_property(string aliasname)
		{
			return new BIOSCommandInstance(aliasname);
		}

		[ManagementEnumerator]
		public static IEnumerable Instances()
		{
			// The alias file is parsed again on every enumeration rather than cached.
			var instances = new Builder(string.Empty).FromEmbeddedAliasFile();

			Log.Information("Alias Name {0}", instances.ToString());
			if (instances != null)
			{
				// The iterator yields lazily, one instance per alias entry, in the collection's
				// order. Duplicate names in the file would yield duplicate keys.
				foreach (var instance in instances)
				{
					yield return make_property(instance.Name);
				}
			}
		}

		/// <summary>
		/// instance get
		/// </summary>

		[ManagementBind]
		public static BIOSCommandInstance GetInstance([ManagementName("SettingsProperty")] string prop)
		{
			try
			{
				// This is the same scan as Instances. The first entry whose name equals prop under
				// case-sensitive == becomes the instance, so "Boot Order" does not bind "boot
				// order".
				var instances = new Builder(string.Empty).FromEmbeddedAliasFile();

				Log.Information("Alias Name {0}", instances.ToString());
				if (instances != null)
				{
					foreach (var instance in instances)
					{
						if (instance.Name == prop)
						{
							return make_property(instance.Name);
						}
					}
				}
			}
			catch (Exception e)
			{
				// Any exception raised while loading or scanning is logged and swallowed here, so
				// the method falls through to the throw below.
				Log.Information("GetInstance: " + e.Message);
				Log.Information(e.StackTrace);
			}
			// Reached when no name matched, when the collection was null, or after a logged
			// exception; callers cannot tell these apart.
			throw new InstanceNotFoundException();
		}

		[ManagementProbe]
		[ManagementQualifier("Description", Value = "provider id")]
		public override string ID
		{
			get { return correlationId; }
		}

		#region Public Features

		/// <summary>
		/// Backing field for the key. It is set only in the constructor, which makes
		/// SettingsProperty read-only.
		/// </summary>
		string _settingsProperty;

		/// <summary>
		/// Because of ManagementKey, GetInstance's prop argument binds an instance through this
		/// property.
		/// </summary>
		[ManagementKey]
		[ManagementQualifier("Description", Value = "IXVEVO BIOS Setting")]
		public string SettingsProperty
		{
			get
			{
				return _settingsProperty;
			}
		}

		[ManagementProbe]
		[ManagementQualifier("Description", Value = "Provider description")]

		public override string Description { get { return name; } }

		[ManagementProbe]
		[ManagementQualifier("Description", Value = "Publisher name")]
		public override string Publisher { get { return publisher; } }

		[ManagementProbe]
		[ManagementQualifier("Description", Value = "Provider version")]
		public string Version
		{
			// The product version is read from the executing assembly's file each time this is
			// queried.
			get { return FileVersionInfo.GetVersionInfo(Assembly.GetExecutingAssembly().Location).ProductVersion; }
		}
		#endregion

		#region IZGenericInstanceServiceContract Implementation

		[ManagementTask]
		public int get(string xmlDocument, out string xmlResponse)
		{
			Log.Information("Received I0 - get");

            DocumentParser parser = new DocumentParser();
			List<SiamDirective> getDirectives;
			bool rollback = false;
			// Fills getDirectives and the rollback flag from the XML; the last argument makes the
			// parser expect GET directives.
			var getRequestStatus = parser.DecodeRequestDirectives(xmlDocument, out getDirectives, out rollback, SiamRequestDirectiveType.GET);

			// A non-OK decode status is returned as the task result with an empty response, before
			// the rollback flag is looked at.
			if (getRequestStatus != DocumentDispositionCode.OK)
			{
				Log.Information("getRequestDirective failed to process input");
				xmlResponse = "";
				return (int)getRequestStatus;
			}

			// Checked only after a successful decode. A request marked for rollback gets
			// ROLLBACK_REQUEST_INVALID and no per-item answers.
			if (rollback)
			{
				Log.Information("Rollback not supported on a get operation");
				xmlResponse = "";
				return (int)DocumentDispositionCode.ROLLBACK_REQUEST_INVALID;
			}

			var getResponse = new SiamGetResponse()
			{
				responses = new List<SiamGetItemResponse>()
			};
			// One response is added per directive, in directive order; an empty directive list
			// gives a response with no items.
			foreach (var directive in getDirectives)
			{
				var operation = (SiamGet)directive;
				getResponse.responses.Add(evaluateGetOperation(operation));
			}
			// The task result is whatever code toXml returns while writing xmlResponse with the OK
			// document code.
			return (int)getResponse.toXml(DocumentDispositionCode.OK, out xmlResponse);
		}

		/// <summary>
		/// Every requested name is reported as MethodNotFound. The response echoes the name with an
		/// empty value and the dictionary text for that code.
		/// </summary>
		private SiamGetItemResponse evaluateGetOperation(SiamGet operation)
		{
			var cmpName = operation.Name.ToUpper();
			Log.Information("Get item not recognized: " + operation.Name);
			return new SiamGetItemResponse()
			{
				Code = (int)ItemDispositionCode.MethodNotFound,
				Name = operation.Name,
				Value = "",
				Info = SiamDirective.ItemDispositionCodeDictionary[ItemDispositionCode.MethodNotFound]
			};

		}

		[ManagementTask]
		public int put(string xmlDocument, out string xmlResponse)
		{
			Log.Information("Received I0 - put");

			bool rollback = false;
			List<SiamDirective> putDirectives;

			var parser = new DocumentParser();

			// Same flow as get, but the parser expects PUT directives and each one is cast to
			// SiamPut below.
			var putRequestStatus = parser.DecodeRequestDirectives(xmlDocument, out putDirectives, out rollback, SiamRequestDirectiveType.PUT);

			if (putRequestStatus != DocumentDispositionCode.OK)
			{
				Log.Information("putRequestDirectives failed to process input");
				xmlResponse = "";
				return (int)putRequestStatus;
			}
			// Rollback is refused with the same code get uses, and no items are answered.
			if (rollback)
			{
				Log.Information("We don't support rollback currently, failing the request.");
				xmlResponse = "";
				return (int)DocumentDispositionCode.ROLLBACK_REQUEST_INVALID;
			}

			var putResponse = new SiamPutResponse()
			{
				responses = new List<SiamPutItemResponse>()
			};

			foreach (var directive in putDirectives)
			{
				var operation = (SiamPut)directive;
				putResponse.responses.Add(evaluatePutOperation(operation));
			}

			return (int)putResponse.toXml(DocumentDispositionCode.OK, out xmlResponse);
		}

		/// <summary>
		/// Each put item is answered as MethodNotFound with its name; unlike the get item, no Value
		/// is set.
		/// </summary>
		private SiamPutItemResponse evaluatePutOperation(SiamPut operation)
		{
			var cmpName = operation.Name.ToUpper();
			Log.Information("Put item not recognized: " + operation.Name);
			return new SiamPutItemResponse()
			{
				Code = (int)ItemDispositionCode.MethodNotFound,
				Name = operation.Name,
				Info = SiamDirective.ItemDispositionCodeDictionary[ItemDispositionCode.MethodNotFound]
			};
		}

		[ManagementTask]
		public int exec(string xmlDocument, out string xmlResponse)
		{
			bool rollback = false;
			var parser = new DocumentParser();
			Log.Information("Received I0 - exec");
			List<SiamDirective> execDirectives;

			// Same flow again, with the parser expecting EXEC directives.
			var execRequestStatus = parser.DecodeRequestDirectives(xmlDocument, out execDirectives, out rollback, SiamRequestDirectiveType.EXEC);

			if (execRequestStatus != DocumentDispositionCode.OK)
			{
				Log.Information("execRequestDirectives failed to process input");
				xmlResponse = "";
				return (int)execRequestStatus;
			}
			if (rollback)
			{
				Log.Information("We don't support rollback currently, failing the request.");
				xmlResponse = "";
				return (int)DocumentDispositionCode.ROLLBACK_REQUEST_INVALID;
			}

			var execResponse = new SiamExecResponse()
			{
				responses = new List<SiamExecResponseMethodItem>()
			};

			foreach (var directive in execDirectives)
			{
				var operation = (SiamExec)directive;
				execResponse.responses.Add(evaluateExecOperation(operation));
			}
			return (int)execResponse.toXml(DocumentDispositionCode.OK, out xmlResponse);
		}

		/// <summary>
		/// Exec items are keyed on Method rather than Name, and every method is answered as
		/// MethodNotFound.
		/// </summary>
		private SiamExecResponseMethodItem evaluateExecOperation(SiamExec operation)
		{
			var cmpName = operation.Method.ToUpper();
			Log.Information("Exec item not recognized: " + operation.Method);
			return new SiamExecResponseMethodItem()
			{
				Code = (int)ItemDispositionCode.MethodNotFound,
				Method = operation.Method,
				Info = SiamDirective.ItemDispositionCodeDictionary[ItemDispositionCode.MethodNotFound]
			};
		}

		/// <summary>
		/// Returns 1 whatever enumdata and password hold; neither argument is read.
		/// </summary>
		[ManagementTask]
		public uint Execute(uint enumdata, String password)
		{
			return 1;
		}

		#endregion
	}
}
