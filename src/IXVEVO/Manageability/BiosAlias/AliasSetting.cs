using System.Collections.Generic;

namespace IXVEVO.Manageability.BiosAlias
{
    /// <summary>
    /// One alias entry of the alias file: a friendly setting name with its labels, and the native
    /// settings it may stand for on different platforms (in order of preference).
    /// </summary>
    public class AliasSetting
    {
        public string Name { get; set; }
        public string Category { get; set; }
        public bool PhysicalPresenceRequired { get; set; }

        /// <summary>
        /// Display labels keyed by language ("en", ...).
        /// </summary>
        public Dictionary<string, string> Labels { get; set; } = new Dictionary<string, string>();
        public List<SettingDefinition> Settings { get; set; } = new List<SettingDefinition>();
    }

    /// <summary>
    /// A native setting that an alias stands for, with its limits and its value aliases.
    /// </summary>
    public class SettingDefinition
    {
        public string Name { get; set; }
        public long Min { get; set; }
        public long Max { get; set; }
        public List<SettingValue> Values { get; set; } = new List<SettingValue>();
    }

    /// <summary>
    /// An alias value and the native values that it stands for.
    /// </summary>
    public class SettingValue
    {
        public string Name { get; set; }
        public List<string> Values { get; set; } = new List<string>();
    }
}
