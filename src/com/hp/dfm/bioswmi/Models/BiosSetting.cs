namespace com.hp.dfm.bioswmi.Models
{
    /// <summary>
    /// The kinds of BIOS settings: one per setting class of the firmware, plus Date and Time.
    /// </summary>
    public enum BiosSettingType
    {
        String,
        Enumeration,
        Numeric,
        OrderedList,
        Password,
        Date,
        Time
    }

    /// <summary>
    /// A BIOS setting as read from its HP_BIOSSetting instance. String and password settings are
    /// plain BiosSetting objects; the kinds with a value of their own have a subclass.
    /// </summary>
    public class BiosSetting
    {
        public string Name { get; internal set; }
        public BiosSettingType Type { get; internal set; }
    }

    /// <summary>
    /// An integer setting; Value is its current number.
    /// </summary>
    public class BiosNumericSetting : BiosSetting
    {
        public int Value { get; internal set; }
    }

    /// <summary>
    /// An enumeration setting; Value is its current choice.
    /// </summary>
    public class BiosEnumerationSetting : BiosSetting
    {
        public string Value { get; internal set; }
    }

    /// <summary>
    /// An ordered-list setting; Value holds its items in order.
    /// </summary>
    public class BiosOrderedListSetting : BiosSetting
    {
        public string[] Value { get; internal set; }
    }
}
