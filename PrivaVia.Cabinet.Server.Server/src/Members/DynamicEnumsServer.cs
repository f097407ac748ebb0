/*
 * Reads the dynamic enum types configured on the backend and hands them out as dictionaries keyed
 * by item id, as lists, or as single items. Almost every member goes through
 * GetEnumDictionaryList, which runs one search through EnumTypeItemsHandler per call. Nothing is
 * cached, so each property read or method call queries anew and builds a new dictionary. The
 * boolean passed on decides whether deactivated items are included. Organization types, dossier
 * flags and employees come from their own handlers instead.
 */
using System;
using System.Collections.Generic;
using PrivaVia.Database;
using PrivaVia.Utility;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.EnumType;
using PrivaVia.Cabinet.Server.Server.EnumType;
using PrivaVia.Product.F2.Common.Members;
using PrivaVia.Cabinet.Server.Server.F2;

namespace PrivaVia.Cabinet.Server.Server.Members
{
    /// <summary>
    /// Most member groups follow one pattern. A dictionary getter picks the type id and the active
    /// flag. A list getter copies that dictionary's Values. A single-item getter looks up an id and
    /// gives null, or an empty title, when the id is absent.
    /// </summary>
    public class DynamicEnumsServer : IDynamicEnums
    {
        /// <summary>
        /// Get list maps id's to a list of EnumTypeItem ('Properties') set on the backend. (Description is also included).
        /// GenereralTypeItemList doesn't contain type field so we a bit stucked
        /// </summary>
        /// <param name="typeId"></param>
        /// <returns>Dictionary bases (id to EnumTypeItem)</returns>
        private Dictionary<int, EnumTypeItem> GetEnumDictionaryList(string typeId, bool showActiveOnly)
        {
            // A new handler is created on every call, and no handler state is kept between calls.
            EnumTypeItemsHandler handler = new EnumTypeItemsHandler();
            // true maps to ActiveOnly and false maps to All, so false widens the result to include
            // deactivated items; it does not select only the inactive ones.
            var args = new EnumSearchArguments { TypeId = typeId, Active = showActiveOnly ? EnumSearchArguments.ActiveType.ActiveOnly : EnumSearchArguments.ActiveType.All };
            var list = handler.Search(args, -1);
            var theRes = new Dictionary<int, EnumTypeItem>();
            foreach (var item in list)
            {
                // Assigning through the indexer instead of Add means a repeated id does not throw,
                // and the later item wins. For example, items with ids 3, 5, 3 give two entries,
                // and id 3 holds the second of them.
                theRes[item.Id] = item;
            }
            return theRes;
        }


        /// <summary>
        /// GetEnumTitle
        /// </summary>
        /// <param name="eList"></param>
        /// <param name="EnumId"></param>
        /// <returns></returns>
        private string GetEnumTitle(Dictionary<int, EnumTypeItem> eList, int EnumId)
        {
            // An absent id gives an empty string rather than null; a present id returns the item's
            // Title as stored.
            if (eList.ContainsKey(EnumId))
                return eList[EnumId].Title;
            else
                return "";
        }


        /// <summary>
        /// Returns all EnumTypeItems for supplied enumtype like "keyword". Replaced to funktion __Dynamic_GeneralTypeItemList
        /// </summary>
        /// <param name="typeId"></param>
        /// <returns>Dictionary bases (id to EnumTypeItem)</returns>
        public Dictionary<int, EnumTypeItem> GeneralTypeItems(string typeId)
        {
            // Passes true, so deactivated items are left out here and in everything built on this
            // method, namely GeneralTypeItemList and GetGeneralTypeItem.
            return GetEnumDictionaryList(typeId, true);
        }

        /// <summary>
        /// GeneralTypeItemList is like GeneralTypeItems but result is a list instead of a dictionary.
        /// </summary>
        /// <param name="typeId"></param>
        /// <returns></returns>
        public List<EnumTypeItem> GeneralTypeItemList(string typeId)
        {
            // Copies the dictionary's Values, so the order is the dictionary's enumeration order,
            // not a sort by title or id.
            return new List<EnumTypeItem>(GeneralTypeItems(typeId).Values);
        }

        /// <summary>
        /// Returns EnumTypeItem specified index.
        /// Set Eg. __Dynamic.GetGeneralTypeItem("ToDoType", 4).Title
        /// </summary>
        /// <param name="typeId"></param>
        /// <param name="id"></param>
        /// <returns></returns>
        public EnumTypeItem GetGeneralTypeItem(string typeId, int id)
        {
            Dictionary<int, EnumTypeItem> Dict = GeneralTypeItems(typeId);
            if (Dict.ContainsKey(id))
                return Dict[id];
            else
                return null;
        }

        public PrivaVia.Product.F2.Common.UserInfoBasic GetEmployee(int staffId)
        {
            PrivaVia.Product.F2.Common.Employee theEmp = EmployeeHandler.GetEmployee(staffId);
            // Only Staffid, Login and Name of the employee are carried over into the lighter
            // UserInfoBasic.
            return new PrivaVia.Product.F2.Common.UserInfoBasic(theEmp.Staffid, theEmp.Login, theEmp.Name);
        }

        /// <summary>
        /// Returns active Keywords
        /// </summary>
        /// <returns>Dictionary mapping id to EnumTypeItem</returns>
        public System.Collections.Generic.IReadOnlyDictionary<int, EnumTypeItem> KeyWords()
        {
            // The Dictionary built by GetEnumDictionaryList is exposed through the read-only
            // interface type; a new instance is made on each call.
            return GetEnumDictionaryList("KeyWord", true);
        }

        /// <summary>
        /// Returns a dictionary of ESDH journalplanen
        /// </summary>
        /// <returns>A dictionary mapping ids to journalplan items</returns>
        public Dictionary<int, EnumTypeItem> Journalplans()
        {
            // Passes false, so deactivated journal plans are included as well. KeyWords, by
            // contrast, keeps only active items.
            return GetEnumDictionaryList("Journalplan", false);
        }

        /// <summary>
        /// Returns a dictionary of ActionCode's (SU)
        /// </summary>
        /// <returns> A dictionary mapping ActionCode and Index values </returns>
        public Dictionary<int, EnumTypeItem> ActionCodes()
        {
            // Like Journalplans, this includes inactive action codes.
            return GetEnumDictionaryList("ActionCode", false);
        }

        #region Endorsement

        public Dictionary<int, EnumTypeItem> F2EndorsementRemarkItemTypes
        {
            get
            {
                // Not cached: every read of this property runs the search again, so hold the
                // result in a local when it is needed more than once.
                return GetEnumDictionaryList("F2EndorsementRemark", true);
            }
        }

        public List<EnumTypeItem> F2EndorsementRemarkItemTypeList
        {
            get
            {
                return new List<EnumTypeItem>(F2EndorsementRemarkItemTypes.Values);
            }
        }

        public string GetF2EndorsementRemarkItemType(int id)
        {
            // Unknown or inactive ids give an empty string rather than null.
            return this.GetEnumTitle(this.F2EndorsementRemarkItemTypes, id);
        }

        public Dictionary<int, EnumTypeItem> F2EndorsementMinisterItemTypes
        {
            get
            {
                return GetEnumDictionaryList("F2EndorsementMinister", true);
            }
        }

        public List<EnumTypeItem> F2EndorsementMinisterItemTypeList
        {
            get
            {
                return new List<EnumTypeItem>(F2EndorsementMinisterItemTypes.Values);
            }
        }

        public string GetF2EndorsementMinisterItemType(int id)
        {
            // Same lookup as for the remark types, but against the minister type; unknown or
            // inactive ids give an empty string.
            return this.GetEnumTitle(this.F2EndorsementMinisterItemTypes, id);
        }

        #endregion

        #region Diverse
        public Dictionary<int, EnumTypeItem> F2ManagerMeetingCategoryItemTypes
        {
            get
            {
                return GetEnumDictionaryList("F2ManagerMeetingCategory", true);
            }
        }

        public List<EnumTypeItem> F2ManagerMeetingCategoryItemTypeList
        {
            get
            {
                return new List<EnumTypeItem>(F2ManagerMeetingCategoryItemTypes.Values);
            }
        }

        public string GetF2ManagerMeetingCategoryItemType(int id)
        {
            // Looks up only among active categories; an unknown or inactive id gives an empty
            // string.
            return this.GetEnumTitle(this.F2ManagerMeetingCategoryItemTypes, id);
        }

        #endregion
        #region Requisition

        public Dictionary<int, EnumTypeItem> F2RequisitionAssessmentItemTypes
        {
            get
            {
                return GetEnumDictionaryList("F2RequisitionAssessment", true);
            }
        }

        public List<EnumTypeItem> F2RequisitionAssessmentItemTypeList
        {
            get
            {
                return new List<EnumTypeItem>(F2RequisitionAssessmentItemTypes.Values);
            }
        }

        public EnumTypeItem GetF2RequisitionAssessmentItemType(int id)
        {
            // Unlike the endorsement lookups, this returns the whole item, and null for an unknown
            // or inactive id.
            if (F2RequisitionAssessmentItemTypes.ContainsKey(id))
                return F2RequisitionAssessmentItemTypes[id];
            return null;
        }
        #endregion

        public Dictionary<int, EnumTypeItem> F2RequisitionReceiverAssessmentItemTypes
        {
            get
            {
                return GetEnumDictionaryList("F2RequisitionReceiverAssessment", true);
            }
        }

        public List<EnumTypeItem> F2RequisitionReceiverAssessmentItemTypeList
        {
            get
            {
                return new List<EnumTypeItem>(F2RequisitionReceiverAssessmentItemTypes.Values);
            }
        }

        public EnumTypeItem GetF2RequisitionReceiverAssessmentItemType(int id)
        {
            if (F2RequisitionReceiverAssessmentItemTypes.ContainsKey(id))
                return F2RequisitionReceiverAssessmentItemTypes[id];
            return null;
        }

        #region "Dokumenter" - same as AccessCodes, but lives under "Dokumenter" in dynamic enums

        public Dictionary<int, EnumTypeItem> F2DocumentAccessItemTypes
        {
            // Active-only variant. The WithInactive pair below reads the same type id with
            // deactivated items included.
            get => GetEnumDictionaryList("F2DocumentAccess", true);
        }
        public Dictionary<int, EnumTypeItem> F2DocumentAccessItemTypesWithInactive
        {
            get => GetEnumDictionaryList("F2DocumentAccess", false);
        }

        public List<EnumTypeItem> F2DocumentAccessItemTypeList
        {
            get
            {
                return new List<EnumTypeItem>(F2DocumentAccessItemTypes.Values);
            }
        }

        public List<EnumTypeItem> F2DocumentAccessItemTypeListWithInactive
        {
           get => new List<EnumTypeItem>(F2DocumentAccessItemTypesWithInactive.Values);
        }

        public EnumTypeItem GetF2DocumentAccessItemType(int id)
        {
            // Looks up only in the active set, so an id present in
            // F2DocumentAccessItemTypesWithInactive can still give null here.
            if (F2DocumentAccessItemTypes.ContainsKey(id))
                return F2DocumentAccessItemTypes[id];
            return null;
        }

        #endregion

        #region Adgangsbegrænsning

        public Dictionary<int, EnumTypeItem> M4LimitationItemTypes
        {
            get
            {
                return GetEnumDictionaryList("M4Limitation", true);
            }
        }

        public List<EnumTypeItem> M4LimitationItemTypeList
        {
            get
            {
                return new List<EnumTypeItem>(M4LimitationItemTypes.Values);
            }
        }

        public EnumTypeItem GetM4LimitationItemType(int id)
        {
            // Active-only lookup; an unknown or deactivated limitation id gives null.
            if (M4LimitationItemTypes.ContainsKey(id))
                return M4LimitationItemTypes[id];
            return null;
        }
        #endregion

        #region "parties"
        /// <summary>
        /// Organization Types have been defined as Dynamic Enums in parties - this property delivers the possible types.
        /// </summary>
        public List<OrganizationTypeObject> OrganizationTypes
        {
            get
            {
                // Comes from OrganizationTypeHandler, not from the enum search, so the active-only
                // flag of the other members has no part in this result.
                return OrganizationTypeHandler.GetOrganizationTypes();
            }
        }
        #endregion

        /// <summary>
        /// Returns all Dossier Flags.
        /// </summary>
        /// <returns>List of dossier flags. (Properties for that type)</returns>
        public List<EnumTypeItem> DossierFlags
        {
            get
            {
                // Uses DossierFlagHandler.GetAllFlags instead of GetEnumDictionaryList, and
                // creates a new handler on each read.
                return (new DossierFlagHandler()).GetAllFlags();
            }
        }

        public List<EnumTypeItem> DisposalCodes
        {
            get
            {
                // The type id comes from EnumTypeConstants rather than a literal; only active
                // items are included.
                return new List<EnumTypeItem>(GetEnumDictionaryList(EnumTypeConstants.DisposalCodeEnumTypeId, true).Values);
            }
        }

        public Dictionary<int, EnumTypeItem> GetApprovalProcessTypeItemTypes(bool onlyActive = true)
        {
            // onlyActive defaults to true; pass false to include deactivated process types.
            return GetEnumDictionaryList("ApprovalProcessType", onlyActive);
        }

        public List<EnumTypeItem> GetApprovalProcessTypeItemTypeList(bool onlyActive = true)
        {
            return new List<EnumTypeItem>(GetApprovalProcessTypeItemTypes(onlyActive).Values);
        }

        public EnumTypeItem GetApprovalProcessType(int id, bool onlyActive = true)
        {
            // Builds the full set with the same onlyActive filter. So GetApprovalProcessType(id,
            // false) can return an item for which GetApprovalProcessType(id) returns null.
            var types = GetApprovalProcessTypeItemTypes(onlyActive);

            if (types.ContainsKey(id))
                return types[id];

            return null;
        }

        public Dictionary<int, EnumTypeItem> GetApprovalSecretariatFlagItemTypes(bool onlyActive = true)
        {
            // The type id comes from EnumTypeConstants; otherwise this follows the same pattern as
            // the approval process types.
            return GetEnumDictionaryList(EnumTypeConstants.ApprovalSecretariatFlagId, onlyActive);
        }

        public List<EnumTypeItem> GetApprovalSecretariatFlagItemTypeList(bool onlyActive = true)
        {
            return new List<EnumTypeItem>(GetApprovalSecretariatFlagItemTypes(onlyActive).Values);
        }

        public EnumTypeItem GetApprovalSecretariatFlag(int id, bool onlyActive = true)
        {
            var types = GetApprovalSecretariatFlagItemTypes(onlyActive);

            if (types.ContainsKey(id))
                return types[id];

            return null;
        }

        /// <summary>
        /// Returns phrase administration groups.
        /// </summary>
        /// <returns>List of phrase administration groups. (Properties for that type)</returns>
        public List<EnumTypeItem> PhraseAdministrationGroups
        {
            get
            {
                // Active phrase administration groups only, copied from the dictionary's Values.
                return new List<EnumTypeItem>(GetEnumDictionaryList(EnumTypeConstants.PhraseAdministrationGroupsEnumTypeId, true).Values);
            }
        }

        #region dossier parties
        public Dictionary<int, EnumTypeItem> GetDossierPartyTypes(bool onlyActive = true)
        {
            return GetEnumDictionaryList("DossierPartyType", onlyActive);
        }

        public List<EnumTypeItem> GetDossierPartyTypeList(bool onlyActive = true)
        {
            return new List<EnumTypeItem>(GetDossierPartyTypes(onlyActive).Values);
        }

        public EnumTypeItem GetDossierPartyType(int id, bool onlyActive = true)
        {
            // Same pattern as the approval lookups: the filter follows onlyActive, and a missing
            // id gives null.
            var types = GetDossierPartyTypes(onlyActive);

            if (types.ContainsKey(id))
                return types[id];

            return null;
        }
        #endregion
    }
}
