/*
 * Read access to configurable lookup values, mostly EnumTypeItem entries identified by an int id.
 * Most sets come in three forms: a dictionary keyed by id, a list, and a single lookup by id, so
 * callers choose the shape they need. The general sets are selected by a string typeId. Some sets
 * take an onlyActive parameter that defaults to true.
 */
using System.Collections.Generic;
using PrivaVia.Product.F2.Common.Members;

namespace PrivaVia.Product.F2.Common
{
    public interface IDynamicEnums
    {
        /// <summary>
        /// The three general members share a string typeId that picks the set; the int id is the
        /// key inside that set.
        /// </summary>
        Dictionary<int, EnumTypeItem> GeneralTypeItems(string typeId);
        List<EnumTypeItem> GeneralTypeItemList(string typeId);
        EnumTypeItem GetGeneralTypeItem(string typeId, int id);

        /// <summary>
        /// Returns UserInfoBasic for an int staff id rather than an EnumTypeItem.
        /// </summary>
        UserInfoBasic GetEmployee(int staffId);

        /// <summary>
        /// KeyWords returns a read-only dictionary, while Journalplans and ActionCodes return a
        /// plain Dictionary.
        /// </summary>
        IReadOnlyDictionary<int, EnumTypeItem> KeyWords();
        Dictionary<int, EnumTypeItem> Journalplans();
        Dictionary<int, EnumTypeItem> ActionCodes();

        Dictionary<int, EnumTypeItem> F2EndorsementRemarkItemTypes { get; }
        List<EnumTypeItem> F2EndorsementRemarkItemTypeList { get; }
        /// <summary>
        /// Remark, minister and manager meeting lookups return a string for an id. The requisition,
        /// access and limitation lookups return the whole EnumTypeItem.
        /// </summary>
        string GetF2EndorsementRemarkItemType(int id);

        Dictionary<int, EnumTypeItem> F2EndorsementMinisterItemTypes { get; }
        List<EnumTypeItem> F2EndorsementMinisterItemTypeList { get; }
        string GetF2EndorsementMinisterItemType(int id);

        Dictionary<int, EnumTypeItem> F2ManagerMeetingCategoryItemTypes { get; }
        List<EnumTypeItem> F2ManagerMeetingCategoryItemTypeList { get; }
        string GetF2ManagerMeetingCategoryItemType(int id);

        Dictionary<int, EnumTypeItem> F2RequisitionAssessmentItemTypes { get; }
        List<EnumTypeItem> F2RequisitionAssessmentItemTypeList { get; }
        EnumTypeItem GetF2RequisitionAssessmentItemType(int id);

        Dictionary<int, EnumTypeItem> F2RequisitionReceiverAssessmentItemTypes { get; }
        List<EnumTypeItem> F2RequisitionReceiverAssessmentItemTypeList { get; }
        EnumTypeItem GetF2RequisitionReceiverAssessmentItemType(int id);

        Dictionary<int, EnumTypeItem> F2DocumentAccessItemTypes { get; }
        /// <summary>
        /// Access types come in plain and WithInactive forms. Approval process types, secretariat
        /// flags and party types use an onlyActive parameter instead.
        /// </summary>
        Dictionary<int, EnumTypeItem> F2DocumentAccessItemTypesWithInactive { get; }
        List<EnumTypeItem> F2DocumentAccessItemTypeList { get; }
        List<EnumTypeItem> F2DocumentAccessItemTypeListWithInactive { get; }
        EnumTypeItem GetF2DocumentAccessItemType(int id);

        Dictionary<int, EnumTypeItem> M4LimitationItemTypes { get; }
        List<EnumTypeItem> M4LimitationItemTypeList { get; }
        EnumTypeItem GetM4LimitationItemType(int id);

        /// <summary>
        /// Organization types come as OrganizationTypeObject, not as EnumTypeItem, and have no
        /// lookup by id.
        /// </summary>
        List<OrganizationTypeObject> OrganizationTypes { get; }

        /// <summary>
        /// Dossier flags and disposal codes are list-only, with no lookup by id.
        /// </summary>
        List<EnumTypeItem> DossierFlags { get; }

        List<EnumTypeItem> DisposalCodes { get; }

        /// <summary>
        /// onlyActive defaults to true on each of the three approval process type members.
        /// </summary>
        Dictionary<int, EnumTypeItem> GetApprovalProcessTypeItemTypes(bool onlyActive = true);
        List<EnumTypeItem> GetApprovalProcessTypeItemTypeList(bool onlyActive = true);
        EnumTypeItem GetApprovalProcessType(int id, bool onlyActive = true);

        /// <summary>
        /// Secretariat flags have a list and a single lookup but no dictionary form.
        /// </summary>
        List<EnumTypeItem> GetApprovalSecretariatFlagItemTypeList(bool onlyActive = true);
        EnumTypeItem GetApprovalSecretariatFlag(int id, bool onlyActive = true);

        List<EnumTypeItem> PhraseAdministrationGroups { get; }

        /// <summary>
        /// Party types likewise offer only a list and a single lookup, both taking onlyActive.
        /// </summary>
        List<EnumTypeItem> GetDossierPartyTypeList(bool onlyActive = true);
        EnumTypeItem GetDossierPartyType(int id, bool onlyActive = true);
    }
}
