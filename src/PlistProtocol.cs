using System.Xml.Serialization;

#region Plist Data Interfaces

/// <summary>
/// The visitor enums
/// indicating for which type of plist element we are visiting
/// </summary>
public enum PlistNodeType
{
    /// <summary>
    /// Zero is the default of the enum, so an unset field reads as unknown.
    /// </summary>
    _UNKNOWN = 0,
    STRING,
    NUMBER,
    BOOLEAN,
    DATE,
    DATA,
    DICTIONARY,
    ARRAY
};

/// <summary>
/// The supported iOS App dependent keys.
/// We're adding only those we're interested in.
/// New entries are welcome.
/// </summary>
public enum PlistKeyString
{
    /// <summary>
    /// Member names match the plist key spellings, so renaming one changes the key it maps to.
    /// </summary>
    CFBundleVersion,
    CFBundleDisplayName,
    CFBundleIdentifier,
    LSApplicationCategoryType,
    CFBundleShortVersionString
};

#endregion // Plist Data Interfaces
