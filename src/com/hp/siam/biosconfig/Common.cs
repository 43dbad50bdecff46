/*
 * Decodes an incoming request document into directives and builds failure responses for exec, put
 * and get items. DecodeRequestDirectives wraps DocumentParser and turns either a non-success parse
 * result or a rollback request into a false return with a numeric failure code. Each
 * Create...FailedResponse method logs the item's method or name and returns a response carrying
 * the given disposition code and its text.
 */
using System.Collections.Generic;
using com.hp.siam.models;
using Serilog;

namespace com.hp.siam.biosconfig
{
    class Common
    {

        #region Parse Management Interface API Input/Output Script
        /// <summary>
        /// Parses input XML from Mgmt interfaceAPI
        /// </summary>
        /// <returns>true if the directives were decoded</returns>
        /// <param name="xmlDocument">string</param>
        internal static bool DecodeRequestDirectives(string xmlDocument, out string xmlResponse, out List<SiamDirective> directives, out int failureResponseCode,
                                                    SiamRequestDirectiveType siamRequestDirectiveType)
        {
            // Outputs are assigned first so every return path leaves them set; xmlResponse stays
            // empty on all paths here.
            xmlResponse = "";
            failureResponseCode = 0;

            bool rollbackRequested = false;
            DocumentParser docParser = new DocumentParser();

            // The parser fills directives and reports whether rollback was requested; directives
            // come back to the caller even when this method returns false.
            DocumentDispositionCode requestProcessingResult = docParser.DecodeRequestDirectives(xmlDocument, out directives, out rollbackRequested,
                siamRequestDirectiveType);
            if (requestProcessingResult != DocumentDispositionCode.SUCCESS)
            {
                Log.Information("siamRequestDirectiveTypeRequestDirectives failed to process input");
                xmlResponse = "";
                // The parser's disposition code is passed back as its integer value.
                failureResponseCode = (int)requestProcessingResult;
                return false;
            }
            else if (rollbackRequested)
            {
                // A document that parsed successfully but asks for rollback is still refused,
                // reported with the temp-unavailable code.
                Log.Information("We don't support rollback currently, failing the request.");
                xmlResponse = "";
                failureResponseCode = (int)DocumentDispositionCode.DocumentDispositionTempUnavailable;
                return false;
            }
            return true;
        }

        #endregion 

        #region Create Response Script

        internal static SiamExecResponseMethodItem CreateSiamExecFailedResponse(SiamExec operation, ItemDispositionCode itemDispositionCode)
        {
            Log.Information("Exec item not recognized: " + operation.Method);
            // Info is the text mapped to the disposition code in
            // SiamDirective.ItemDispositionCodeDictionary; the same lookup fills put and get
            // failures.
            return new SiamExecResponseMethodItem
            {
                Code = (int)itemDispositionCode,
                Method = operation.Method,
                Info = SiamDirective.ItemDispositionCodeDictionary[itemDispositionCode]
            };

        }

        internal static SiamPutItemResponse CreateSiamPutFailedResponse(SiamPut operation, ItemDispositionCode itemDispositionCode)
        {
            Log.Information("Put item not recognized: " + operation.Name);
            return new SiamPutItemResponse
            {
                Code = (int)itemDispositionCode,
                Name = operation.Name,
                Info = SiamDirective.ItemDispositionCodeDictionary[itemDispositionCode]
            };
        }

        internal static SiamGetItemResponse CreateSiamGetFailedResponse(SiamGet operation, ItemDispositionCode itemDispositionCode)
        {
            Log.Information("Get item not recognized: " + operation.Name);
            // Unlike the exec and put responses, a get response also carries Value, which is left
            // empty on failure.
            return new SiamGetItemResponse
            {
                Code = (int)itemDispositionCode,
                Name = operation.Name,
                Value = "",
                Info = SiamDirective.ItemDispositionCodeDictionary[itemDispositionCode]
            };
        }

        #endregion

    }
}
