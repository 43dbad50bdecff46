using System.IO;
using System.Linq;
using System.Xml.Linq;
using Serilog;

namespace IXVEVO.Manageability.BiosAlias
{
    /// <summary>
    /// Reads the alias file embedded in this assembly into alias entries.
    /// </summary>
    public class Builder
    {
        /// <summary>
        /// Manifest name of the alias file that ships inside the assembly.
        /// </summary>
        private const string AliasResource = "IXVEVO.Manageability.BiosAlias.BiosAliases.xml";

        /// <summary>
        /// Every caller passes string.Empty; the embedded alias file is always the one read.
        /// </summary>
        public Builder(string resourceName)
        {
        }

        /// <summary>
        /// Returns the alias entries in file order. With presentOnly, only the entries with at least
        /// one native setting present on this machine are kept.
        /// </summary>
        public CollectionOf<AliasSetting> FromEmbeddedAliasFile(bool presentOnly = true)
        {
            XDocument document;
            using (Stream stream = typeof(Builder).Assembly.GetManifestResourceStream(AliasResource))
            {
                document = XDocument.Load(stream);
            }

            var aliasSettings = new CollectionOf<AliasSetting>();
            foreach (XElement aliasElement in document.Root.Elements("AliasSetting"))
            {
                var aliasSetting = new AliasSetting
                {
                    Name = (string)aliasElement.Attribute("Name"),
                    Category = (string)aliasElement.Attribute("Category") ?? string.Empty,
                    PhysicalPresenceRequired = (bool?)aliasElement.Attribute("PhysicalPresenceRequired") ?? false
                };
                foreach (XElement labelElement in aliasElement.Elements("Label"))
                {
                    aliasSetting.Labels[(string)labelElement.Attribute("Language")] = labelElement.Value;
                }
                foreach (XElement settingElement in aliasElement.Elements("Setting"))
                {
                    var setting = new SettingDefinition
                    {
                        Name = (string)settingElement.Attribute("Name"),
                        Min = (long?)settingElement.Attribute("Min") ?? 0,
                        Max = (long?)settingElement.Attribute("Max") ?? 0
                    };
                    foreach (XElement valueElement in settingElement.Elements("Value"))
                    {
                        var settingValue = new SettingValue { Name = (string)valueElement.Attribute("Name") };
                        settingValue.Values.AddRange(valueElement.Elements("Native").Select(n => n.Value));
                        setting.Values.Add(settingValue);
                    }
                    aliasSetting.Settings.Add(setting);
                }

                if (presentOnly && !aliasSetting.Settings.Any(s => AliasUtils.IsSettingPresent(s.Name)))
                {
                    Log.Information("Alias setting '{0}' has no setting present on this machine", aliasSetting.Name);
                    continue;
                }
                aliasSettings.Add(aliasSetting);
            }
            return aliasSettings;
        }
    }
}
