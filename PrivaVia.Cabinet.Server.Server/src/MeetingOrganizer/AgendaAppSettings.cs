/*
 * Holds static, read-only agenda settings: a character mapping used when stripping invalid file
 * name characters, a boolean flag, and text templates whose {0} placeholder is filled when agenda
 * items or dossiers are copied or moved. AgendaItemCopyInfoTemplate_To is the only entry that is a
 * DBAppSetting, and it carries a description and a settings group.
 */
using PrivaVia.DBAppSettings;
using PrivaVia.Utility;

namespace PrivaVia.Cabinet.Server.Server.MeetingOrganizer;

public static class AgendaAppSettings
{
    /// <summary>
    /// AgendaDossierHelper passes this value when it sanitizes file names, before it creates any
    /// dossier document.
    /// </summary>
    public static readonly AppSetting<string> InvalidFileNameCharacterMapping = new AppSetting<string>("Agenda.InvalidFileNameCharacterMapping", "/:-",false,null,AppSetting.TrimSetting.EnableTrim);
    public static readonly AppSetting<bool> UserAsAgendaAndMinutesDossierCreator = new AppSetting<bool>("Agenda.UserAsAgendaAndMinutesDossierCreator", true);
    public static readonly AppSetting<string> AgendaItemCopyInfoTemplate = new AppSetting<string>("Agenda.AgendaItemCopyInfoTemplate", "(Copied from the meeting '{0}')");
    public static readonly AppSetting<string> AgendaItemMoveInfoTemplate = new AppSetting<string>("Agenda.AgendaItemMoveInfoTemplate", "(Moved from the meeting '{0}')");
    public static readonly AppSetting<string> MeetingDossierCopyInfoTemplate = new AppSetting<string>("Agenda.MeetingDossierCopyInfoTemplate", "(Copy created on {0} when copying an agenda item)");

    public static readonly DBAppSetting<string> AgendaItemCopyInfoTemplate_To = new DBAppSetting<string>("AgendaItemCopyInfoTemplate_To",
        "(Copied to the meeting '{0}')", "This description is tagged onto a minutes item when its associated agenda item is copied to another meeting. If you change the default value, you must create a new entry with a translation in your dictionary file.",
        35, DBAppSettingGroupEnum.StructuredMeeting);

}
