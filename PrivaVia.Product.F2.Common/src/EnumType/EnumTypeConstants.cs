/*
 * Holds the string TypeId values for the known enum types. ActionCodeEnumSearchArguments sets its
 * TypeId from ActionCodeEnumTypeId, and EnumTypeLocalizer uses DossierFlagTypeId to build dossier
 * flag keys. The fields are static readonly rather than const, so referencing assemblies read them
 * at run time and they cannot appear in attributes or switch labels.
 */
namespace PrivaVia.Product.F2.Common.EnumType
{
    public class EnumTypeConstants
    {
        public static readonly string JournalPlanEnumTypeId = "JournalPlan";
        public static readonly string ActionCodeEnumTypeId = "ActionCode";
        public static readonly string DisposalCodeEnumTypeId = "DisposalCode";
        public static readonly string KeywordEnumTypeId = "Keyword";
        public static readonly string DocumentAccessTypeEnumTypeId = "F2DocumentAccess";
        public static readonly string F2ManagerMeetingCategoryEnumTypeId = "F2ManagerMeetingCategory";
        public static readonly string TimeTrackerClassificationTypeId = "TimeTrackerClassification";
        public static readonly string PhraseAdministrationGroupsEnumTypeId = "PhraseAdministrationGroups";
        public static readonly string DossierPartyType = "DossierPartyType";
        public static readonly string DossierFlagTypeId = "DossierFlag";
        public static readonly string ApprovalSecretariatFlagId = "ApprovalSecretariatFlag";
    }
}
