/*
 * Kinds of change that case help can propose. Most changes come as a plain member plus a Force
 * variant, for example SetAccessToUnit and ForceSetAccessToUnit. Several also have a matching
 * Selected member, for example AccessToUnitSelected. Values are implicit, so inserting a member
 * renumbers every member after it.
 */
namespace PrivaVia.Product.F2.Common.CaseHelp
{
    public enum SuggestedChangeType
    {
        SetAccessToUnit,
        ForceSetAccessToUnit,
        SetAccessToAll,
        ForceSetAccessToAll,
        Journalize,
        ForceJournalize,
        SetLetterDateToToday,
        ForceSetLetterDateToToday,
        AccessToUnitSelected,
        AccessToAllSelected,
        JournalizeSelected,
        SetLetterDateToTodaySelected,
        SetInProgress,
        ForceSetInProgress,
        SetClosed,
        ForceSetClosed,
        StatusSelected,
        AttachToCase,
        AccessOnSaveJournalizeToAccessForDepartment,
        AccessOnSaveSuggestToAccessForDepartment,
        AccessOnSaveForDepartmentSelected,
        AccessOnSaveJournalizeToAccessForResponsible,
        AccessOnSaveSuggestToAccessForResponsible,
        AccessOnSaveForResponsibleSelected,
    }
}
