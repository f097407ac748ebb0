/*
 * Reads and creates dossier party types, which are enum type items stored under one fixed type id,
 * using a generic handler for queries and an items service for inserts. Every lookup filters on
 * that type id and yields null when nothing matches. The "Active" variants also return null unless
 * the item is active at the current time. Creation stamps the type id, checks the PartyEditor
 * privilege, normalises and validates the item, and only then inserts it.
 */
using System;
using System.Collections.Generic;
using PrivaVia;
using PrivaVia.Castle;
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Product.F2.Common.ErrorHandling;
using static PrivaVia.Product.F2.Common.RolePrivilege;
using PrivaVia.Utility;
using PushService.Common;

using IDependencyResolver = PrivaVia.Utility.IDependencyResolver;
using ObjectContainer = PrivaVia.Castle.ObjectContainer;
using ValidationException = PrivaVia.ErrorHandling.ValidationException;
using PrivaVia.Cabinet.Server.Server.EnumType;

namespace PrivaVia.Cabinet.Server.Server.F2
{
    public class DossierPartyTypeHandler
    {
        /// <summary>
        /// Localization delegate applied to every user-facing error message in this class.
        /// </summary>
        private static LocalizeFormatDelegate _ = new LocalizeFormatDelegate(FileLocalizer.Default.Localize);
        private GenericHandler<EnumTypeItem> enumHandler = new GenericHandler<EnumTypeItem>(null, null, null);
        private EnumTypeItemsService EnumTypeItemsService = new EnumTypeItemsService();
        /// <summary>
        /// Every query here filters on this value, so items belonging to other enum types are never
        /// returned or counted as duplicates.
        /// </summary>
        public const String typeId = "DossierPartyType";

        public DossierPartyTypeHandler()
        {
        }

        #region Read

        public List<EnumTypeItem> GetAllPartyTypes(bool includeInactive = false)
        {
            var parameters = new Dictionary<string, object>();
            parameters["@typeId"] = typeId;

            var query = "typeId = @typeId";
            // Filters only on the stored active flag, unlike the IsActive(DateTime.Now) checks
            // used elsewhere; results are ordered by title.
            if (!includeInactive)
                query += " and active = 1";

            return enumHandler.Read(query, parameters, 0, "title");

        }

        public EnumTypeItem GetPartyType(string title)
        {
            EnumTypeItem item = enumHandler.ReadSingleNullable(false, "typeId = @param1 and title = @param2",
                typeId, title);

            return item;
        }

        public EnumTypeItem GetPartyType(int? dossierPartyTypeId)
        {
            // A missing id returns null without running a query.
            if (!dossierPartyTypeId.HasValue)
                return null;

            EnumTypeItem item = enumHandler.ReadSingleNullable(false, "typeId = @param1 and id = @param2",
                typeId, dossierPartyTypeId.Value);

            return item;
        }

        /// <summary>
        /// Activity is evaluated at the current time, so the result can change even when the data
        /// does not.
        /// </summary>
        public EnumTypeItem GetActivePartyType(string title)
        {
            var partyType = GetPartyType(title);
            // also make sure dossierPartyType is active
            if (partyType == null || !partyType.IsActive(DateTime.Now))
                return null;
            return partyType;
        }

        public EnumTypeItem GetActivePartyTypeByTitle(string title)
        {
            return GetActivePartyType(title);
        }

        public EnumTypeItem GetActivePartyTypeByExternalId(string externalId)
        {
            var enumTypeItem = enumHandler.ReadSingleNullable(false, "typeId = @param1 and ExternalId = @param2",
                typeId, externalId);
            if (enumTypeItem == null || !enumTypeItem.IsActive(DateTime.Now))
                return null;
            return enumTypeItem;
        }

        /// <summary>
        /// Skips the activity check, so inactive items are returned too.
        /// </summary>
        public EnumTypeItem GetPartyTypeByExternalId(string externalId)
        {
            var enumTypeItem = enumHandler.ReadSingleNullable(false, "typeId = @param1 and ExternalId = @param2",
                typeId, externalId);
            return enumTypeItem;
        }


        #endregion

        #region Write

        private void CheckAccess()
        {
            var currentUser = ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>().Context.CurrentUserInfo;
            // Callers without the PartyEditor privilege get MissingPrivilegeException, and nothing
            // is written.
            if (!currentUser.HasUserPrivilege(PrivilegeTypeType.PartyEditor))
                throw new MissingPrivilegeException(_("Only a party administrator can edit partytypes"), false, true,
                    PrivilegeTypeType.PartyEditor);
        }

        public EnumTypeItem CreateDossierPartyType(EnumTypeItem item)
        {
            item.TypeId = DossierPartyTypeHandler.typeId;
            CheckAccess();
            // Validate mutates the item: it resets fields and trims the title before the insert
            // sees it.
            Validate(item, true);
            EnumTypeItemsService.Insert(item, true);
            return item;
        }

        public bool IsActiveDossierPartyType(int dossierPartyTypeId)
        {
            var foundEnumTypeItem = GetPartyType(dossierPartyTypeId);
            return foundEnumTypeItem != null && foundEnumTypeItem.IsActive(DateTime.Now);
        }

        public bool IsActiveDossierPartyType(string title)
        {
            var foundEnumTypeItem = GetPartyType(title);
            return foundEnumTypeItem != null && foundEnumTypeItem.IsActive(DateTime.Now);
        }

        private void Validate(EnumTypeItem item, bool isCreate)
        {
            item.TypeId = DossierPartyTypeHandler.typeId;
            // rydd dataene
            if (isCreate)
            {
                // Create ignores caller-supplied state; for example, an item sent with Active =
                // false and a parent id is stored as active with no parent.
                item.Priority = 0;
                item.Description = String.Empty;
                item.Active = true;
                item.ActiveFromDate = item.ActiveToDate = null;
                item.Deleted = false;
                item.ParentId = null;
            }

            // A null title becomes empty and " Client " becomes "Client", so a whitespace-only
            // title fails the next check.
            item.Title = (item.Title ?? String.Empty).Trim();
            if (String.IsNullOrEmpty(item.Title))
                throw new ValidationException(_("You must enter a value for this field"));
            // On update the item's own id is excluded, so saving an unchanged title is not
            // reported as a duplicate.
            if (DossierPartyTypeExists(item.Title, isCreate ? null : (int?)item.Id))
                throw new ValidationException(_("Another partytype with this title already exists"));
        }

        private bool DossierPartyTypeExists(string title, int? ignoredId)
        {
            List<EnumTypeItem> existingTags;
            if (ignoredId.HasValue)
                existingTags = enumHandler.Read("typeId = @param1 AND title = @param2 AND id <> @param3",
                    new object[] { DossierPartyTypeHandler.typeId, title, ignoredId.Value });
            else
                existingTags = enumHandler.Read("typeId = @param1 AND title = @param2",
                    new object[] { DossierPartyTypeHandler.typeId, title });
            // Any match at all, active or not, counts as a clash, because the query has no active
            // filter.
            return existingTags.Count > 0;
        }

        #endregion
    }
}
