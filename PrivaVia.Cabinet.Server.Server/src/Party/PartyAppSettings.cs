/*
 * Declares the party-related configuration settings as static read-only fields, created when the
 * class is first initialized. The AppSetting fields are built from a key and, in most cases, a
 * second value, and every key but one starts with "Party.". The DBAppSetting fields also take a
 * description text, a setter privilege, a settings group and, for some, a ClientSetting flag.
 */
using PrivaVia.DBAppSettings;
using PrivaVia.Utility;

namespace PrivaVia.Cabinet.Server.Server.Party;

public static class PartyAppSettings
{
    public static readonly AppSetting<int> CPRLegalAgeRelationFilter = new AppSetting<int>("Party.CPRLegalAgeRelationFilter", 18);
    public static readonly AppSetting<bool> GetCPRRelations = new AppSetting<bool>("Party.GetCPRRelations", false);
    /// <summary>
    /// This AppSetting is built with 0 as its second argument. It is separate from the database
    /// setting RelationLevelsToShow further down, which is built with 2.
    /// </summary>
    public static readonly AppSetting<int> CPRRelationLevels = new AppSetting<int>("Party.CPRRelationLevels", 0);
    public static readonly AppSetting<string> FieldDataCPRKeyPrefix = new AppSetting<string>("Party.FieldDataCPRKeyPrefix", "CPR_Record:");
    public static readonly AppSetting<string> MergePartyPrefix = new AppSetting<string>("Party.MergePartyPrefix", "mergeparty_");
    public static readonly AppSetting<int> PartySearchDelayInMs = new AppSetting<int>("Party.SearchDelayInMs", 200);
    public static readonly AppSetting<int> PartySearchMinKeyStrokes = new AppSetting<int>("Party.SearchMinKeyStrokes", 0);
    public static readonly AppSetting<bool> InvolvedPartiesTypes_ShowRegistryParties = new AppSetting<bool>("Party.InvolvedPartiesTypes.ShowRegistryParties", false);
    /// <summary>
    /// The format is a template with nested if/else/end blocks. With no SpecificPartyName and no
    /// DossierPartyType, it shows Name alone when Name equals EMail, and otherwise Name with a
    /// parenthesised EMail part. With only a DossierPartyType, it shows "Name (DossierPartyType)".
    /// With a SpecificPartyName, it shows "SpecificPartyName - Name", adding a parenthesised
    /// SpecificPartyEmail part when that name and e-mail differ.
    /// </summary>
    public static readonly AppSetting<string> ExternalPartyDisplayStringFormat = new AppSetting<string>("Party.ExternalPartyDisplayStringFormat", "$[ if SpecificPartyName = \"\" ]$$[ if DossierPartyType = \"\" ]$$[ if Name = EMail ]$$Name$$[ else ]$$Name$$ (:EMail:)$$[ end ]$$[ else ]$$Name$ ($DossierPartyType$)$[ end ]$$[ else ]$$[ if SpecificPartyName = SpecificPartyEmail ]$$SpecificPartyName$ - $Name$$[ else ]$$SpecificPartyName$$ (:SpecificPartyEmail:)$ - $Name$$[ end ]$$[ end ]$");
    /// <summary>
    /// Unlike the other AppSetting fields, this one is built from its key alone, and its key has no
    /// "Party." prefix.
    /// </summary>
    public static readonly AppSetting<int> DefaultExternalPartyLocationId = new AppSetting<int>("DefaultExternalPartyLocationId");

    public static readonly DBAppSetting<bool> RemoveAllPartyNodeInSearchWindows = new DBAppSetting<bool>(
        "RemoveAllPartyNodeInSearchWindows", false,
        "This setting removes the node 'All parties' from all search windows (not the main window)", DBAppSettingPrivileges.PrivaViaSetter, DBAppSettingGroupEnum.Parties);

    /// <summary>
    /// This setting and ExternalPartiesWhereEveryoneCanEdit name each other in their description
    /// texts, so renaming either key leaves a stale name in the other's text.
    /// </summary>
    public static readonly DBAppSetting<bool> EveryoneHasWriteAccessToExternalParties = new DBAppSetting<bool>(
        "EveryoneHasWriteAccessToExternalParties", false,
        "If true, everyone can create and edit external parties. If false, only administrators and users with the party editor privilege for external parties can create and edit external parties. Also see ExternalPartiesWhereEveryoneCanEdit.", DBAppSettingPrivileges.PrivaViaSetter, DBAppSettingGroupEnum.Parties);

    /// <summary>
    /// Built with null as the second argument rather than an empty array.
    /// </summary>
    public static readonly DBAppSetting<int[]> ExternalPartiesWhereEveryoneCanEdit = new DBAppSetting<int[]>(
        "ExternalPartiesWhereEveryoneCanEdit", null,
        "A list of locations in the party registry where all users are allowed to create/edit/delete external parties. The locations are specified as a list of party-numbers. Also see EveryoneHasWriteAccessToExternalParties.", DBAppSettingPrivileges.PrivaViaSetter, DBAppSettingGroupEnum.Parties);

    /// <summary>
    /// Seven sizes, from 32 to 288, in ascending order. This setting and ShowRolesTabOnUsers are
    /// the only ones in this class that use PrivaViaSuperSetter instead of PrivaViaSetter.
    /// </summary>
    public static readonly DBAppSetting<int[]> SupportedPartyPictureSizes = new DBAppSetting<int[]>("SupportedPartyPictureSizes", new[] { 32, 48, 60, 100, 120, 150, 288 },
        "Determines which party picture sizes we support in the system.", DBAppSettingPrivileges.PrivaViaSuperSetter, DBAppSettingGroupEnum.Parties);

    /// <summary>
    /// Marked with DBAppSettingFlagEnum.ClientSetting, as are ShowRolesTabOnUsers,
    /// ShowSuggestionDetailsOnMouseOver and ExpandExternalPartyNodeIsDisabled; the other settings
    /// in this class pass no flag.
    /// </summary>
    public static readonly DBAppSetting<bool> EnablePartyPicturesEverywhere = new DBAppSetting<bool>(
        "EnablePartyPicturesEverywhere", true,
        "Determines whether party pictures are shown everywhere in the client, e.g. in the chat and the top right corner. If set to true the users might experience som blinking when opening chats.",
        DBAppSettingPrivileges.PrivaViaSetter, DBAppSettingGroupEnum.Parties, DBAppSettingFlagEnum.ClientSetting);

    public static readonly DBAppSetting<int> RelationLevelsToShow = new DBAppSetting<int>(
        "RelationLevelsToShow", 2,
        "This setting determines how many levels of relations to show in party relations dialogs opened from the case window.\n\n'-1' shows all relations\n'0' shows only the party (no relations)\n'1' shows one level of relations (the party's direct relations - mother, father, children, spouse, ...)\n'2' shows the parties relations and their direct relations\netc.",
        DBAppSettingPrivileges.PrivaViaSetter, DBAppSettingGroupEnum.Parties);

    /// <summary>
    /// Filed under the General group rather than Parties. It is the only setting here that passes
    /// logErrorIfNoItemInDataBase: false.
    /// </summary>
    public static readonly DBAppSetting<bool> ShowRolesTabOnUsers = new DBAppSetting<bool>(
        "ShowRolesTabOnUsers", false,
        "This setting determines whether the 'roles' tab are shown when showing the user properties/details outside of the 'Units and users' administrator dialog.",
        DBAppSettingPrivileges.PrivaViaSuperSetter, DBAppSettingGroupEnum.General, DBAppSettingFlagEnum.ClientSetting, logErrorIfNoItemInDataBase: false);

    public static readonly DBAppSetting<bool> ShowSuggestionDetailsOnMouseOver = new DBAppSetting<bool>(
        "ShowSuggestionDetailsOnMouseOver", false,
        "This setting determines whether details about suggestions should be visible on mouse over",
        DBAppSettingPrivileges.PrivaViaSetter, DBAppSettingGroupEnum.Search, DBAppSettingFlagEnum.ClientSetting);

    /// <summary>
    /// The description is split over two concatenated literals. The joined text keeps one space
    /// between its sentences only because the first literal ends with a space.
    /// </summary>
    public static readonly DBAppSetting<bool> ExpandExternalPartyNodeIsDisabled = new DBAppSetting<bool>(
        "ExpandExternalPartyNodeIsDisabled", false,
        "This setting determines whether users can expand the External parties node, if set to 'true', users won't be able to expand the external party node. "
        + "Helpful when the node has too many children and can't be expanded due to perfomance issues.", DBAppSettingPrivileges.PrivaViaSetter, DBAppSettingGroupEnum.Parties, DBAppSettingFlagEnum.ClientSetting);
}
