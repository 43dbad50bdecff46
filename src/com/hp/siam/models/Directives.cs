using System.Collections.Generic;

namespace com.hp.siam.models
{
    /// <summary>
    /// One directive of a request document.
    /// </summary>
    public abstract class SiamDirective
    {
        /// <summary>
        /// The Info text of each ItemDispositionCode value.
        /// </summary>
        public static readonly Dictionary<ItemDispositionCode, string> ItemDispositionCodeDictionary = new Dictionary<ItemDispositionCode, string>
        {
            { ItemDispositionCode.OK, "Success" },
            { ItemDispositionCode.GenericFailure, "Directive failed" },
            { ItemDispositionCode.MethodNotFound, "Unknown method" },
            { ItemDispositionCode.INVALID_PROPERTY, "Invalid property" },
            { ItemDispositionCode.MISMATCHED_ARGUMENT_TYPES, "Mismatched argument types" },
            { ItemDispositionCode.PF_NOTSUPPORTED, "Not supported" },
            { ItemDispositionCode.PF_FAILED, "Failed" },
            { ItemDispositionCode.PF_WMI_ERROR, "WMI error" },
            { ItemDispositionCode.PF_BAD_PARAM_STR, "Bad parameter" },
            { ItemDispositionCode.PF_INVALID_STATE, "Invalid state" },
            { ItemDispositionCode.PF_NOTFOUND, "Not found" },
            { ItemDispositionCode.INTERNAL_ERROR, "Internal error" },
            { ItemDispositionCode.DEVICE_BUSY, "Device busy" },
        };
    }

    /// <summary>
    /// &lt;get name=".."/&gt;
    /// </summary>
    public class SiamGet : SiamDirective
    {
        public string Name { get; set; }
    }

    /// <summary>
    /// &lt;put name=".." value=".."&gt; with optional &lt;beam .../&gt; children.
    /// </summary>
    public class SiamPut : SiamDirective
    {
        public string Name { get; set; }
        public string Value { get; set; }
        public List<BeamParam> BeamParams { get; set; } = new List<BeamParam>();
    }

    /// <summary>
    /// &lt;beam name=".." value=".." auth=".."/&gt; inside a put.
    /// </summary>
    public class BeamParam
    {
        public string Name { get; set; }
        public string Value { get; set; }
        public string AuthString { get; set; }
    }

    /// <summary>
    /// &lt;exec method=".."&gt; with &lt;param name=".." value=".."/&gt; children.
    /// </summary>
    public class SiamExec : SiamDirective
    {
        public string Method { get; set; }
        public SiamExecParameters Parameters { get; set; } = new SiamExecParameters();
    }

    public class SiamExecParameters : List<SiamExecParameter>
    {
    }

    public class SiamExecParameter
    {
        public string Name { get; set; }
        public string Value { get; set; }
    }
}
