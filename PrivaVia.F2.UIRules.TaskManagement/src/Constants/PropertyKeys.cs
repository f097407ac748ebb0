/*
 * Holds the string keys that name script properties and value kinds, so every lookup uses the same
 * spelling.
 */
namespace PrivaVia.F2.UIRules.TaskManagement.F2Script.Constants;

public static class PropertyKeys
{
    public const string Dossier = "dossier";
    /// <summary>
    /// This key is f2case, which differs from the member name.
    /// </summary>
    public const string Case = "f2case";
    public const string Party = "party";
    public const string PartyGroup = "partygroup";
    public const string Enum = "enum";
    public const string InstallationReferences = "installationreferences";
    public const string Assert = "assert";
    /// <summary>
    /// From here down, each value comes from nameof and equals its capitalized member name, e.g.
    /// String gives "String", unlike the lowercase literals above.
    /// </summary>
    public const string String = nameof(String);
    public const string Int = nameof(Int);
    public const string Double = nameof(Double);
    public const string Decimal = nameof(Decimal);
    public const string Date = nameof(Date);
    public const string TimeSpan = nameof(TimeSpan);
    public const string Document = nameof(Document);
    public const string Log = nameof(Log);
}
