/*
 * Manages the items of enum types (keyword lists, with journal plans handled specially) on the
 * server: creating, renaming, activating, moving, sorting, bulk saving from an editor, and XML
 * import and export. Public methods hand storage to the item, info, details and requirement
 * handlers created in the constructor, and most then reread the item through InfoHandler so
 * callers get it as stored. Priorities are set as items are placed, and the per-type sort key is
 * refreshed afterwards, once per type in bulk operations. Abbreviation clashes and unconfirmed
 * imports raise UserConfirmationException, which the caller can answer by calling again with
 * Confirmed set. For journal plan items, an optional authority link is kept as an organization
 * requirement and kept in step with save arguments or import sync keys.
 */
using PrivaVia.Castle;
using PrivaVia.Database;
using PrivaVia.ErrorHandling;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.ActionCode;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Product.F2.Common.EnumType;
using PrivaVia.Utility;
using CuttingEdge.Conditions;
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace PrivaVia.Cabinet.Server.Server.EnumType
{
	public class EnumTypeItemsService
	{
		#region Constants

		/// <summary>
		/// Shared log for the class; debug entries trace each rename, move, activation and
		/// abbreviation check.
		/// </summary>
		static readonly ILog Logger = LogManager.GetLogger(typeof(EnumTypeService));

		/// <summary>
		/// Localization delegate used like a format call: the first argument is the text and the
		/// rest fill its {0}, {1} placeholders, as in the user-facing messages below.
		/// </summary>
		private static readonly LocalizeFormatDelegate _ = new LocalizeFormatDelegate(PrivaVia.Utility.FileLocalizer.Default.Localize);

		private const int TREE_DEPTH_MAX = 10;
		#endregion Constants

		#region Private Fields
		/// <summary>
		/// Handlers are built once per service instance in the constructor and shared by all its
		/// methods. ItemsHandler does item storage, InfoHandler rereads the info returned to
		/// callers, and TypesHandler supplies type titles for generated external ids.
		/// </summary>
		EnumTypesHandler TypesHandler;
		EnumTypeItemsHandler ItemsHandler;
		EnumTypeItemInfoHandler InfoHandler;
		private EnumTypeItemDetailsHandler EnumTypeItemDetailsHandler;
		/// <summary>
		/// Saves the action-code requirements tied to a journal plan item in
		/// CreateOrUpdateJournalPlan.
		/// </summary>
		private Server.Case.ActionCodeRequirementHandler ActionCodeRequirementHandler;
		/// <summary>
		/// Reads, creates and deletes the link between a journal plan item and an organization;
		/// used by the journal plan save, import and export paths.
		/// </summary>
		private OrganizationEnumTypeRequirementService OrganizationEnumTypeRequirementService;
		#endregion Private Fields


		#region Context Resolving

		/// <summary>
		/// Resolved from the container on each access; CurrentUserInfo below is taken from it for
		/// party lookups during import.
		/// </summary>
		public ICurrentUserService CurrentUserService
		{
			get { return ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>(); }
		}

		private ICurrentUserInformation CurrentUserInformation
		{
			get { return CurrentUserService.Context; }
		}

		private EsdhUserInfo CurrentUserInfo
		{
			get { return CurrentUserInformation.CurrentUserInfo; }
		}

		#endregion Context Resolving

		#region Private Properties
		/// <summary>
		/// Cache of every item by id. It is filled on the first read of ItemsFromId and not rebuilt
		/// by this class afterwards, so items inserted later by the same instance are not in it. It
		/// is only passed to external-id generation.
		/// </summary>
		private Dictionary<int, Product.F2.Common.EnumTypeItem> _itemsFromId;

		private Dictionary<int, Product.F2.Common.EnumTypeItem> ItemsFromId
		{
			get
			{
				if (_itemsFromId == null)
					_itemsFromId = EnumTypeItemsHelper.CreateItemsDictionary(ItemsHandler.GetAllItems());
				return _itemsFromId;
			}
		}
		#endregion Private Properties

		#region Init

		public EnumTypeItemsService()
		{
			TypesHandler = new EnumTypesHandler();
			ItemsHandler = new EnumTypeItemsHandler();
			InfoHandler = new EnumTypeItemInfoHandler();
			EnumTypeItemDetailsHandler = new EnumTypeItemDetailsHandler();
			ActionCodeRequirementHandler = new Case.ActionCodeRequirementHandler();
			OrganizationEnumTypeRequirementService = new OrganizationEnumTypeRequirementService();
		}
		#endregion Init


		#region Public Methods

		/// <summary>
		/// Matches by type and title as passed to the handler; true when any item is found.
		/// </summary>
		public bool ItemExists(string typeId, string title)
		{
			return ItemsHandler.GetItem(typeId, title) != null;
		}

		/// <summary>
		/// onlyActive is forwarded to the handler, so with false an inactive item also counts as
		/// existing.
		/// </summary>
		public bool ItemWithExternalIdExists(string typeId, string externalId, bool onlyActive)
		{
			return ItemsHandler.GetItemByExternalId(typeId, externalId, onlyActive) != null;
		}

		/// <summary>
		/// Saves a batch of edits from a client: deletions, updates of existing items and inserts
		/// of new ones carrying negative temporary ids, possibly nested under each other. Only
		/// users with the keyword administrator privilege may call it; others get an exception
		/// before anything is written.
		/// </summary>
		public void PersistEnumTypeItemChanges(IEnumerable<EnumTypeItem> items)
		{
			RolePrivilegeHandler privilegeHandler = new RolePrivilegeHandler();

			if (!privilegeHandler.HasUserPrivilege(RolePrivilege.PrivilegeTypeType.KeyWordAdministrator))
			{
				throw new Exception("Only administrators can change keywords");
			}

			// Items are split by whether they have a parent. The lists below collect new items so
			// they are inserted after all deletes and updates have run.
			List<EnumTypeItem> itemsWithNoParent = new List<EnumTypeItem>();
			List<EnumTypeItem> itemsWithParent = new List<EnumTypeItem>();

			List<EnumTypeItem> sortedItems = new List<EnumTypeItem>();
			List<EnumTypeItem> rootNewItems = new List<EnumTypeItem>();
			List<EnumTypeItem> childNewItems = new List<EnumTypeItem>();

			foreach (var item in items)
			{
				if (item.ParentId.HasValue)
					itemsWithParent.Add(item);
				else
					itemsWithNoParent.Add(item);
			}

			// Every item in the batch without a parent is marked not applicable before it is saved
			// or inserted.
			itemsWithNoParent.ForEach(item => item.Applicable = false);

			//Because children from existing items must update their parents
			//and parents from new items must be updated first (because children must know about parents)
			// we need to guarantee the correct order here
			sortedItems.AddRange(itemsWithParent);
			sortedItems.AddRange(itemsWithNoParent);

			// Deleted items are removed unless ItemsHandler reports children that are not deleted,
			// checked against this batch; in that case they are skipped without error. Existing
			// items are updated, and the sort key refresh is left for the end.
			foreach (var item in sortedItems)
			{
				if (item.Deleted)//Delete the item
				{
					if (ItemsHandler.HasChildrenThatAreNotDeleted(item.Id, items))
					{
						continue;
					}

					ItemsHandler.Delete(item);
				}
				else if (item.Id < 0) //New item
				{
					// A negative id marks an item not yet stored. It is queued instead of
					// inserted, so parents can be stored before their children.
					if (!item.ParentId.HasValue) //Item with no parent
					{
						rootNewItems.Add(item);
					}
					else //Item with parent
					{
						childNewItems.Add(item);
					}
				}
				else
				{
					ItemsHandler.Update(item, false);
				}
			}

			// New root items go in first. Each insert yields a real id, and queued new children
			// pointing at the temporary id are repointed to it. Example: root -1 stored as 50
			// turns a child with ParentId -1 into ParentId 50.
			foreach (var item in rootNewItems)
			{
				int prevId = item.Id;
				int id = Insert(item, false);

				// Update the parent id of the top new child that was beeing moved to be a root item
				foreach (var childItem in childNewItems)
				{
					// Only direct children are remapped here. A new child whose parent is itself a
					// new child is remapped when that parent is inserted below.
					if (childItem.ParentId == prevId)
						childItem.ParentId = id;
				}
			}

			// The remaining new children are inserted one at a time. Each pass prefers one whose
			// parent already has a stored (non-negative) id, otherwise it takes the first one
			// left. After each insert, its pending children are repointed. Example: child -2, now
			// under 50, is stored as 51, so grandchild -3 with ParentId -2 becomes ParentId 51 and
			// is stored next.
			var pendingChildItems = new List<EnumTypeItem>(childNewItems);
			while (pendingChildItems.Count > 0)
			{
				var item = pendingChildItems.FirstOrDefault(c => c.ParentId >= 0) ?? pendingChildItems[0];
				pendingChildItems.Remove(item);
				int prevId = item.Id;
				int id = Insert(item, false);

				foreach (var childItem in pendingChildItems)
				{
					if (childItem.ParentId == prevId)
						childItem.ParentId = id;
				}
			}

			//Update the sort keys
			foreach (var type in items.Select(e => e.TypeId).Distinct())
				ItemsHandler.UpdateSortKey(type);
		}

		/// <summary>
		/// Fills in a generated ExternalId when the item has none, stores the item and returns the
		/// new id from the handler. Bulk callers pass updateSortKey false and refresh the type's
		/// sort key once at the end, not after every insert.
		/// </summary>
		public int Insert(EnumTypeItem newItem, bool updateSortKey = true)
		{
			CreateExternalIdIfMissing(newItem);

			int id = ItemsHandler.Create(newItem);

			if (updateSortKey)
				ItemsHandler.UpdateSortKey(newItem.TypeId);

			return id;
		}

		/// <summary>
		/// Rename, Deactivate and Activate each perform the change through ItemsHandler, then
		/// reread the item via InfoHandler, so the caller gets the item as read back after the
		/// change.
		/// </summary>
		public Product.F2.Common.EnumType.EnumTypeItemInfo Rename(EnumTypeRenameArgs args)
		{
			Logger.DebugFormat("Renaming enumtype item with id {0}. New title: {1}", args.Id, args.Title);

			ItemsHandler.RenameItem(args.Id, args.Title);
			return InfoHandler.GetItemById(args.Id);
		}

		public Product.F2.Common.EnumType.EnumTypeItemInfo Deactivate(EnumTypeDeactivateArgs args)
		{
			Logger.DebugFormat("Deactivating enumtype item with id {0} and its subitems", args.Id);

			ItemsHandler.Deactivate(args.Id);
			return InfoHandler.GetItemById(args.Id);
		}

		public Product.F2.Common.EnumType.EnumTypeItemInfo Activate(EnumTypeActivateArgs args)
		{
			Logger.DebugFormat("Activating enumtype item with id {0}", args.Id);

			ItemsHandler.Activate(args.Id);

			// The abbreviation check uses the reread item's id, type and abbreviation. Unless
			// args.Confirmed is set, a shared abbreviation ends the call with a
			// UserConfirmationException after the activation request.
			EnumTypeItemInfo result = InfoHandler.GetItemById(args.Id);
			ValidateAbbreviation(args, result.Id, result.TypeId, result.Abbreviation);

			return result;
		}

		public EnumTypeItemInfo UpdateApplicable(ApplicableArgs args)
		{
			// Loads the item with useLock false, changes only Applicable and writes it back with
			// the handler's default update.
			var item = ItemsHandler.GetItemByIdLocalized(args.Id, false);

			item.Applicable = args.Applicable;

			ItemsHandler.Update(item);

			return InfoHandler.GetItemById(args.Id);
		}

		public EnumTypeItemInfo Create(EnumTypeCreateArgs args)
		{
			// Unlike CreateAndReturnItem, this path does not check that the ExternalId is unused.
			int id = CreateItemHelper(args);

			return InfoHandler.GetItemById(id);
		}

		public EnumTypeItem CreateAndReturnItem(EnumTypeCreateArgs args, bool useLock)
		{
			// The uniqueness check searches every type and includes inactive items. An ExternalId
			// used anywhere blocks creation with a ValidationException naming the existing item.
			ValidateExternalIdIsUnique(args.ExternalId);

			int id = CreateItemHelper(args);

			return ItemsHandler.GetItemByIdLocalized(id, useLock);
		}

		public EnumTypeItemInfo CreateOrUpdateEnumTypeItem(CreateOrUpdateEnumTypeItemArgs args)
		{
			// ExternalId must be non-empty here, whether the call creates or updates.
			ValidateExternalId(args.ExternalId);

			// With no EnumTypeItemId, a new item is created from title, parent, type and
			// ExternalId, after the uniqueness check. Otherwise the existing item is loaded, and
			// its title and ExternalId are overwritten below.
			var item = CreateOrFetchEnumTypeItem(args.EnumTypeItemId, args.Title, args.ParentId, args.TypeId, args.ExternalId);

			if (args.EnumTypeItemId != null)
			{
				item.Title = args.Title;
				item.ExternalId = args.ExternalId;
			}

			// The remaining fields are copied in both cases and saved in one update; the
			// abbreviation check runs after the save.
			item.Abbreviation = args.Abbreviation;
			item.Active = args.Active;
			item.Description = args.Description;
			item.Applicable = args.Applicable;
			item.ActiveFromDate = args.ActiveFrom;
			item.ActiveToDate = args.ActiveTo;
			item.RelatedColor = args.Color;

			ItemsHandler.Update(item);

			ValidateAbbreviation(args, item.Id, item.TypeId, item.Abbreviation);

			return InfoHandler.GetItemById(item.Id);
		}

		public EnumTypeItemInfo CreateOrUpdateJournalPlan(CreateOrUpdateJournalPlanArgs args)
		{
			ValidateExternalId(args.ExternalId);

			// Creates or loads the journal plan item and saves its title, abbreviation and
			// ExternalId, so the authority, details and action codes below can be stored against
			// its id.
			var item = CreateOrUpdateJournalPlanHelper(args, EnumTypeConstants.JournalPlanEnumTypeId);

			// With the authority limitation setting on, the item's single organization requirement
			// is brought in line with AuthorityLimitationDocId. The same organization leaves it
			// alone. A different one is deleted and replaced when a new id is given. A null id
			// deletes any existing requirement. Example: existing 12 with args 15 deletes 12 and
			// creates 15; args null deletes 12 only.
			if (Case.CaseAppSettings.AuthorityLimitationOnJournalPlans)
			{
				var existingRequirement = this.OrganizationEnumTypeRequirementService.GetFromEnumTypeItemId(item.Id);
				if (existingRequirement != null)
				{
					if (existingRequirement.OrganizationId != args.AuthorityLimitationDocId)
					{
						this.OrganizationEnumTypeRequirementService.DeleteRequirement(
							new DeleteOrganizationEnumTypeRequirementArgs
							{
								OrganizationId = existingRequirement.OrganizationId,
								EnumTypeIds = new List<long>
								{
									item.Id
								}
							});
						if (args.AuthorityLimitationDocId != null)
						{
							this.OrganizationEnumTypeRequirementService.CreateRequirement(
								new CreateOrganizationEnumTypeRequirementArgs
								{
									OrganizationId = args.AuthorityLimitationDocId.Value,
									EnumTypeIds = new List<long>
									{
										item.Id
									}
								});
						}
					}
				}
				else
				{
					if (args.AuthorityLimitationDocId != null)
					{
						this.OrganizationEnumTypeRequirementService.CreateRequirement(
							new CreateOrganizationEnumTypeRequirementArgs
							{
								OrganizationId = args.AuthorityLimitationDocId.Value,
								EnumTypeIds = new List<long>
								{
									item.Id
								}
							});
					}
				}

			}

			// Details are loaded, or created in memory, given the help text and access group, then
			// stored with a create-or-update.
			var details = CreateOrFetchEnumTypeItemDetails(item.Id);
			UpdateEnumTypeItemDetailsFields(details, args);

			this.EnumTypeItemDetailsHandler.CreateOrUpdate(details);

			// Action-code requirements are saved keyed by the journal plan item's id.
			this.ActionCodeRequirementHandler.SaveRequirements(new SaveActionCodeArgs()
			{
				ActionCodeEnumTypeItemId = args.ActionCodeEnumTypeItemId,
				journalPlanCode = item.Id
			});

			ValidateAbbreviation(args, item.Id, item.TypeId, item.Abbreviation);

			return InfoHandler.GetItemById(item.Id);
		}

		public EnumTypeItemsDTO GetEnumTypeItemsIfModifiedSince(string typeId, DateTime lastModified)
		{
			// One modification stamp covers all enum type items, not just typeId. Any difference
			// from lastModified, earlier or later, triggers a full reload.
			UpdateDates dates = UpdateInfoHandler.GetModificationDates();

			if (dates.EnumTypeItemsModified != lastModified)
			{
				EnumSearchArguments arguments = new EnumSearchArguments()
				{
					TypeId = typeId,
					Active = EnumSearchArguments.ActiveType.All,
					OrderBy = EnumSearchArguments.SortOrderType.Priority
				};

				// Fetches all items of the type, active and inactive, ordered by priority, with no
				// practical limit on count. The stamp is returned so the caller can pass it back
				// next time.
				var result = ItemsHandler.Search(arguments, int.MaxValue);

				return EnumTypeItemsDTO.OK(result, dates.EnumTypeItemsModified);
			}
			else
			{
				return EnumTypeItemsDTO.NotModified(dates.EnumTypeItemsModified);
			}
		}

		public EnumTypeItemInfo Move(EnumTypeMoveArgs args)
		{
			Logger.DebugFormat("Moving enumtype item with id {0}. RefId = {1}, Position = {2}", args.MoveId, args.RefId, args.NewPosition);

			// Placement relative to RefId and NewPosition is decided inside ItemsHandler.Move; the
			// moved item is reread for the result.
			ItemsHandler.Move(args.MoveId, args.RefId, args.NewPosition);
			return InfoHandler.GetItemById(args.MoveId);
		}

		public EnumTypeItemImportResults ImportFromFile(EnumTypeImportArgs args)
		{
			// Type id and data are required; a missing argument object fails here before any read.
			Condition.Requires(args).IsNotNull();
			Condition.Requires(args.TypeId).IsNotEmpty();
			Condition.Requires(args.Data).IsNotNull();

			EnumTypeItemImportResults results = new EnumTypeItemImportResults();

			// A ParentId that no longer resolves to an item is reported as a change by another
			// user.
			if (args.ParentId != null)
			{
				EnumTypeItem parent = ItemsHandler.GetItemByIdLocalized(args.ParentId.Value, false);
				if (parent == null)
					throw new UpdatedByAnotherUserException();
			}

			//Validate and import
			ImportFromXmlFile(args, results);
			// The import has already run and filled the moved, created and updated lists before
			// Confirmed is checked. An unconfirmed call ends in a UserConfirmationException whose
			// text reports those counts. Only a confirmed call reaches the sort key refresh.
			if (!args.Confirmed)
				throw new UserConfirmationException(BuildAskUserMsg(results), _("Importing enum type items of type '{0}'", args.TypeId));

			ItemsHandler.UpdateSortKey(args.TypeId);

			return results;
		}

		public EnumTypeExportResult ExportToFile(EnumTypeExportArgs args)
		{
			Condition.Requires(args).IsNotNull();
			Condition.Requires(args.TypeId).IsNotEmpty();

			// Only active items are fetched, at all levels (FirstLevel null). Inactive items, and
			// everything beneath them, are therefore never reached from the export roots.
			EnumSearchArguments searchArgs = new EnumSearchArguments();
			searchArgs.TypeId = args.TypeId;
			searchArgs.FirstLevel = null;
			searchArgs.Active = EnumSearchArguments.ActiveType.ActiveOnly;

			var items = ItemsHandler.Search(searchArgs, int.MaxValue);

			// Organization requirements are looked up only for the journal plan type, in one call
			// for all fetched ids; other types export without sync keys.
			var allRequirements = args.TypeId == EnumTypeConstants.JournalPlanEnumTypeId ?
				this.OrganizationEnumTypeRequirementService.GetFromEnumTypeItemIds(items
					.Select(i => (long)i.Id)
					.ToList())
				: new List<OrganizationEnumTypeRequirement>();

			IEnumerable<EnumTypeItem> exportItems = null;
			// With ParentId, the export holds that one item and its subtree; otherwise it holds
			// every top-level item, by priority. A ParentId not among the active items yields an
			// empty list.
			if (args.ParentId != null)
				exportItems = items.Where(e => e.Id == args.ParentId).OrderBy(e => e.Priority);
			else
				exportItems = items.Where(e => e.ParentId == null).OrderBy(e => e.Priority);

			List<EnumTypeImportExportItem> exportData = ConvertExportDTO(exportItems, items, allRequirements);

			byte[] buffer = null;
			// The tree is serialized as XML into memory and returned as raw bytes, in the same
			// list type that ImportFromFile deserializes.
			using (var ms = new System.IO.MemoryStream())
			{
                XmlSerializerSingleton<List<EnumTypeImportExportItem>>.Serialize(ms, exportData);
                buffer = ms.ToArray();
			}

			return new EnumTypeExportResult
			{
				Data = buffer,
			};
		}

		/// <summary>
		/// Sorts the children of one item when EnumTypeItemId is given, otherwise the type's
		/// children for TypeId. With neither set, nothing happens.
		/// </summary>
		public void SortItems(SortEnumTypeItemsArgs args)
		{
			if (args.EnumTypeItemId.HasValue)
				SortItemsHelper(ItemsHandler.GetEnumTypeItemChildren(args.EnumTypeItemId.Value));
			else if (!String.IsNullOrWhiteSpace(args.TypeId))
				SortItemsHelper(ItemsHandler.GetEnumTypeChildren(args.TypeId));
		}
		#endregion  Public Methods

		#region Helpers
		/// <summary>
		/// Builds a new item that is active, applicable and active from today. It is placed after
		/// its siblings via the next priority, then inserted with a sort key refresh.
		/// </summary>
		private int CreateItemHelper(EnumTypeCreateArgs args)
		{
			Logger.DebugFormat("Creating new enumtype-item. TypeId = {0}, Title = {1}", args.TypeId, args.Title);

			var item = new Product.F2.Common.EnumTypeItem();
			item.Active = true;
			item.Title = args.Title;
			item.ParentId = args.ParentId;
			item.TypeId = args.TypeId;
			item.ExternalId = args.ExternalId;
			item.ActiveFromDate = DateTime.Today;

			item.Priority = ItemsHandler.GetNextPriority(args.TypeId, args.ParentId);
			item.Applicable = true;

			int itemId = Insert(item);

			// Create EnumTypeItemDetails if TypeId == "JournalPlan"
			if (string.Equals(item.TypeId, "JournalPlan", StringComparison.InvariantCultureIgnoreCase))
			{
				EnumTypeItemDetailsHandler.CreateOrUpdate(
					new EnumTypeItemDetails()
					{
						EnumTypeItemId = itemId
					});
			}


			return itemId;
		}

		/// <summary>
		/// Only null or empty is rejected; a value made of spaces passes.
		/// </summary>
		private void ValidateExternalId(string externalId)
		{
			if (String.IsNullOrEmpty(externalId))
				throw new ValidationException(_("ExternalId is empty, that is now allowed."));
		}

		private void ValidateExternalIdIsUnique(string externalId)
		{
			// Searches by ExternalId alone across all types, including inactive items.
			EnumTypeItem existingItem = ItemsHandler.GetItemByExternalId(externalId, onlyActive: false);
			if (existingItem != null)
				throw new ValidationException(GetExternalIdExistsErrorMsg(existingItem));
		}

		private string GetExternalIdExistsErrorMsg(EnumTypeItem existingItem)
		{
			string msg = _("The ExternalId already exists in the system. Duplicates are not allowed. The existing item has the title '{0}' and is of type '{1}'.", existingItem.Title, existingItem.TypeId);

			// Inactive duplicates get an extra note in the message.
			if (!existingItem.Active)
				msg += " " + _("(is not active)");

			msg += ".";

			return msg;
		}

		/// <summary>
		/// Creates or loads the item, overwrites abbreviation, ExternalId and title, saves it, and
		/// rereads the stored item.
		/// </summary>
		private EnumTypeItem CreateOrUpdateJournalPlanHelper(CreateOrUpdateJournalPlanArgs args, string typeId)
		{
			var item = CreateOrFetchEnumTypeItem(args.journalPlanCode, args.Title, args.ParentId, typeId, args.ExternalId);

			UpdateEnumTypeItemFields(item, args);

			ItemsHandler.Update(item);

			return ItemsHandler.GetItemByIdLocalized(item.Id, false);
		}

		/// <summary>
		/// A null id creates a new item through CreateAndReturnItem, which checks ExternalId
		/// uniqueness and reads back without a lock. Otherwise the item is loaded by id, and title,
		/// parent, type and ExternalId are not used.
		/// </summary>
		private EnumTypeItem CreateOrFetchEnumTypeItem(int? enumTypeId, string title, int? parentId, string typeId, string externalId)
		{
			EnumTypeItem item;
			if (enumTypeId == null)
			{
				item = CreateAndReturnItem(new EnumTypeCreateArgs
				{
					ParentId = parentId,
					TypeId = typeId,
					Title = title,
					ExternalId = externalId
				}, false);
			}
			else
				item = ItemsHandler.GetItemByIdLocalized(enumTypeId.GetValueOrDefault(), false);

			return item;
		}

		private void UpdateEnumTypeItemFields(EnumTypeItem item, CreateOrUpdateJournalPlanArgs args)
		{
			item.Abbreviation = args.Abbreviation;
			item.ExternalId = args.ExternalId;
			item.Title = args.Title;
		}

		/// <summary>
		/// Returns the stored details, or an unsaved new object for the id; the caller saves it.
		/// </summary>
		private EnumTypeItemDetails CreateOrFetchEnumTypeItemDetails(int enumTypeItemId)
		{
			var details = this.EnumTypeItemDetailsHandler.Get(enumTypeItemId, false);
			if (details == null)
				details = new EnumTypeItemDetails { EnumTypeItemId = enumTypeItemId };

			return details;
		}

		private void UpdateEnumTypeItemDetailsFields(EnumTypeItemDetails itemDetails, CreateOrUpdateJournalPlanArgs args)
		{
			itemDetails.HelpText = args.HelpText;
			itemDetails.AccessGroupId = args.AccessGroupId;
		}

		/// <summary>
		/// Skipped once args.Confirmed is set. The lookup includes the item itself, so more than
		/// one hit means another item shares the abbreviation. Example: items 7 and 12 both use AB;
		/// validating 12 finds two and names item 7 in the question.
		/// </summary>
		private void ValidateAbbreviation(IUserConfirmationArgs args, int itemId, string typeId, string abbreviation)
		{
			Logger.Debug($"Validating abbreviation {abbreviation} for item {itemId} and type {typeId}. IsConfirmed: {args.Confirmed}");
			if (args.Confirmed)
				return;

			var items = ItemsHandler.GetItemsByAbbreviation(typeId, abbreviation, true);

			Logger.Debug($"Found {items.Length} items");

			if (items.Length > 1)
			{
				string itemTitle = items.First(item => item.Id != itemId).Title;

				throw new UserConfirmationException(_("The abbreviation '{0}' is already used for '{1}'.\nIt may cause trouble to have more values with the same abbreviation.\n\nDo you want to continue?", abbreviation, itemTitle), _("The enum type item abbreviation is not unique"));
			}
		}

		/// <summary>
		/// Runs only when ExternalId is null or whitespace. Every stored ExternalId is collected
		/// into a case-insensitive set and passed to EnumTypeItemsHelper.CreateExternalId with the
		/// item cache, plus the type's localized title when TypeId is set.
		/// </summary>
		private void CreateExternalIdIfMissing(EnumTypeItem newItem)
		{
			if (!String.IsNullOrWhiteSpace(newItem.ExternalId))
				return;

			var existingExternalIds = new HashSet<string>(ItemsHandler.GetAllItems().Select(i => i.ExternalId), StringComparer.InvariantCultureIgnoreCase);

			string typeTitle = null;
			if (!string.IsNullOrEmpty(newItem.TypeId))
			{
				var type = TypesHandler.GetEnumTypeByTypeIdUnlocalized(newItem.TypeId);
				typeTitle = EnumTypeLocalizer.GetLocalizedTitle(newItem.TypeId, type.Title);

			}

			EnumTypeItemsHelper.CreateExternalId(newItem, existingExternalIds, ItemsFromId, null, true, typeTitle);
		}

		/// <summary>
		/// Reads the XML into import elements, turning any parse error into a ValidationException
		/// carrying the parser's message. It then validates them and imports them depth-first under
		/// args.ParentId.
		/// </summary>
		private void ImportFromXmlFile(EnumTypeImportArgs args, EnumTypeItemImportResults result)
		{
			List<EnumTypeImportExportItem> importItems = null;
			using (var ms = new System.IO.MemoryStream(args.Data))
			{
				try
				{
					importItems = XmlSerializerSingleton<List<EnumTypeImportExportItem>>.Deserialize(ms);
				}
				catch (Exception ex)
				{
					Logger.DebugFormat("Failed reading data", ex);
					throw new ValidationException(_("Error parsing data: '{0}'", ex.Message));
				}
			}

			ValidateImportItems(importItems, args);

			EnumType enumType = new EnumTypesHandler().GetEnumTypeByTypeIdUnlocalized(args.TypeId);

			// The title path starts with args.ParentTitle when it is given; FindFromTitles
			// compares this path with the stored ancestry.
			List<string> parentTitles = new List<string>();
			if (!string.IsNullOrWhiteSpace(args.ParentTitle))
				parentTitles.Add(args.ParentTitle);

			// A type without MaxLevels allows any depth.
			ImportItemsToDatabaseUsingDFS(importItems, args.ParentId, enumType.Title, parentTitles, result, enumType.MaxLevels ?? int.MaxValue);
		}

		private void ValidateImportItems(List<EnumTypeImportExportItem> importItems, EnumTypeImportArgs args)
		{
			// An empty list, or a null first element, is rejected. Only the top-level elements are
			// checked against args.TypeId here. When a parent is given, it must belong to the type
			// of the first element.
			if (importItems.FirstOrDefault() == null)
			{
				Logger.Debug("No data found");
				throw new ValidationException(_("Invalid data: No data found"));
			}

			var invalidItem = importItems.Find(i => i.TypeId != args.TypeId);
			if (invalidItem != null)
			{
				Logger.DebugFormat("Invalid data typeid '{0}' does not match typeid '{1}' of the element with title '{2}'", args.TypeId, invalidItem.TypeId, invalidItem.Title);
				throw new ValidationException(_("Invalid data typeid '{0}' does not match typeid '{1}' of the element with title '{2}'", args.TypeId, invalidItem.TypeId, invalidItem.Title));
			}

			if (args.ParentId.HasValue)
			{
				var parent = ItemsHandler.GetItemByIdLocalized(args.ParentId.Value, false);
				if (parent.TypeId != importItems.FirstOrDefault()?.TypeId)
				{
					Logger.DebugFormat("Parent typeid '{0}' does not match typeid '{1}' of the first element", parent.TypeId, importItems.FirstOrDefault().TypeId);
					throw new ValidationException(_("Invalid data. Parent typeid '{0}' does not match typeid '{1}' of the first element", parent.TypeId, importItems.FirstOrDefault().TypeId));
				}
			}
		}

		private string BuildAskUserMsg(EnumTypeItemImportResults result)
		{
			StringBuilder b = new StringBuilder();
			// The counts come from the lists filled during the import run.
			b.AppendLine(_("The import will make the following updates:"));
			b.AppendLine();
			b.AppendLine(_("{0} enum type items will be moved.", result.MovedTitles.Count));
			b.AppendLine(_("{0} enum type items will be created.", result.CreatedTitles.Count));
			b.AppendLine(_("{0} enum type items will be updated.", result.UpdatedTitles.Count));
			b.AppendLine();
			b.AppendLine(_("Do you wish to continue?"));

			return b.ToString();
		}

		/// <summary>
		/// Imports one sibling list, then recurses into each element's children with the element's
		/// stored id as parent. Level 1 is the top list; with MaxLevels 2, a grandchild list (level
		/// 3) throws, while an empty list returns before the check. Active items are reread per
		/// list, so later lists see active items stored earlier in the run.
		/// </summary>
		private void ImportItemsToDatabaseUsingDFS(List<EnumTypeImportExportItem> items, int? parentId, string enumTypeTitle, List<string> parentTitles, EnumTypeItemImportResults result, int maxNestingLevel, int currentNestingLevel = 1)
		{
			if (items == null || items.Count == 0)
				return;

			if (currentNestingLevel > maxNestingLevel)
			{
				throw new ValidationException(_("The imported list has more levels of nesting than the enum type allows."));
			}

			// The type used for the lookup comes from the first element of the list.
			string typeId = items.First().TypeId;

			EnumTypeItem[] activeItems = ItemsHandler.GetItemsByTypeIdUnlocalized(typeId, true);

			foreach (EnumTypeImportExportItem item in items)
			{
				EnumTypeItem foundItem = FindExistingItem(item, activeItems, enumTypeTitle, parentTitles);

				int id;
				if (foundItem != null)
				{
					// A found item whose parent differs from the target parent is moved. It takes
					// the new parent and the next priority there, and is counted as moved rather
					// than updated.
					bool hasMoved = false;

					// The item exists, take same action as when update
					if (foundItem.ParentId != parentId)
					{
						hasMoved = true;
						foundItem.ParentId = parentId;
						foundItem.Priority = ItemsHandler.GetNextPriority(typeId, parentId);
					}

					UpdateExistingItem(foundItem, item, hasMoved);

					if (hasMoved)
						result.MovedTitles.Add(foundItem.Title);
					else
						result.UpdatedTitles.Add(foundItem.Title);

					id = foundItem.Id;
				}
				else
				{
					//The item is new, take same action as when create
					id = CreateImportedItem(item, parentId);
					result.CreatedTitles.Add(item.Title);
				}

				// Each child list gets its own copy of the title path plus this element's title,
				// so siblings do not add to each other's paths.
				List<string> currentParentTitles = new List<string>(parentTitles);
				currentParentTitles.Add(item.Title);
				ImportItemsToDatabaseUsingDFS(item.Items, id, enumTypeTitle, currentParentTitles, result, maxNestingLevel, currentNestingLevel + 1);
			}
		}

		/// <summary>
		/// Copies the imported values onto the stored item and saves it, passing hasMoved to the
		/// update.
		/// </summary>
		private void UpdateExistingItem(EnumTypeItem foundItem, EnumTypeImportExportItem item, bool hasMoved)
		{
			item.SetImportValues(foundItem);
			ItemsHandler.Update(foundItem, hasMoved);

			// For journal plans, RequirementOrganizationSyncKey has three cases. An empty string
			// removes any existing authority link. Null (element absent) keeps the link and logs a
			// warning. Any other value is resolved to a party that must be an authority, and that
			// party becomes the sole link.
			if (item.TypeId == EnumTypeConstants.JournalPlanEnumTypeId)
			{
				var journalPlanRequirement = this.OrganizationEnumTypeRequirementService.GetFromEnumTypeItemId(foundItem.Id);

				if (item.RequirementOrganizationSyncKey == "")
				{
					if (journalPlanRequirement != null)
					{
						this.OrganizationEnumTypeRequirementService.DeleteRequirement(
							new DeleteOrganizationEnumTypeRequirementArgs
							{
								OrganizationId = journalPlanRequirement.OrganizationId,
								EnumTypeIds = new List<long>
								{
									foundItem.Id
								}
							});
					}
				}
				else
				{
					if (item.RequirementOrganizationSyncKey == null)
					{
						// If there is no keys specified in the import, we do not remove
						// it if the existing item has any, since we cannot be sure, that it is
						// the item with this sync key, that should be removed - it could have
						// changed, ergo we need to warn the importer, that they need to manually
						// remove the existing synckey before importing next time to remove
						// the requirement.

						if (journalPlanRequirement != null)
						{

							EsdhParty existingRequirementOrganization = null;

							// Organization ids above int.MaxValue are not passed to the party
							// lookup, so they lead to the warning without the authority name.
							if (journalPlanRequirement.OrganizationId <= int.MaxValue)
							{
								int requirementOrganizationId = (int)journalPlanRequirement.OrganizationId;
								existingRequirementOrganization =
									EsdhPartyHandler.GetPartyFromPartyRegistry(requirementOrganizationId, CurrentUserInfo);
							}

							if(existingRequirementOrganization != null)
								Logger.Warn(
									$"No XML element 'RequirementOrganizationSyncKey' defined for journal plan '{foundItem.Title}' with external id '{foundItem.ExternalId}' in the import file. The existing authority '{existingRequirementOrganization.DisplayTitle}' matching the synchronization key '{journalPlanRequirement.OrganizationSyncKey}' was not removed. To remove the existing authority, either specify an empty 'RequirementOrganizationSyncKey' XML element in the import file or remove the existing authority manually from vaule list administration.");

							if (existingRequirementOrganization == null)
								Logger.Warn(
									$"No XML element 'RequirementOrganizationSyncKey' defined for journal plan '{foundItem.Title}' with external id '{foundItem.ExternalId}' in the import file. The existing authority matching the synchronization key '{journalPlanRequirement.OrganizationSyncKey}' was not removed. To remove the existing authority, either specify an empty 'RequirementOrganizationSyncKey' XML element in the import file or remove the existing authority manually.");


						}
						
					}
					else
					{
						// Existing party with sync key
						var requirementOrganization = EsdhPartyHandler.GetPartyFromSynchronizationKey(item.RequirementOrganizationSyncKey, CurrentUserInfo);

						// A party without DocId is treated like no party and ends in
						// MissingResourceException; a party that is not an authority stops the
						// import with ValidationException.
						if (requirementOrganization is {DocId: not null })
						{
							if (requirementOrganization.IsAuthority == false)
								throw new ValidationException(
									_("The journal plan '{0}' cannot be imported, as the synchronization key '{1}' does not match an authority. Please chose a different file, or validate the synchronization key and try again.",
										item.Title, item.RequirementOrganizationSyncKey));

							// An existing link to another organization is replaced by a delete,
							// then a create.
							if (journalPlanRequirement != null)
							{
								if (journalPlanRequirement.OrganizationId != requirementOrganization.DocId.Value)
								{
									this.OrganizationEnumTypeRequirementService.DeleteRequirement(
										new DeleteOrganizationEnumTypeRequirementArgs
										{
											OrganizationId = journalPlanRequirement.OrganizationId,
											EnumTypeIds = new List<long>
											{
												foundItem.Id
											}
										});

									this.OrganizationEnumTypeRequirementService.CreateRequirement(
										new CreateOrganizationEnumTypeRequirementArgs
										{
											OrganizationId = requirementOrganization.DocId.Value,
											EnumTypeIds = new List<long>
											{
												foundItem.Id
											}
										});

								}
								// This is the case where the data that should be imported already exist
							}
							else
							{
								this.OrganizationEnumTypeRequirementService.CreateRequirement(
									new CreateOrganizationEnumTypeRequirementArgs
									{
										OrganizationId = requirementOrganization.DocId.Value,
										EnumTypeIds = new List<long>
										{
											foundItem.Id
										}
									});
							}
						}
						else
							throw new MissingResourceException(
								_("There are no parties, which matches the synchronization key '{1}' for the journal plan '{0}'. Please chose a different file, or validate the synchronization key and try again.",
									item.Title, item.RequirementOrganizationSyncKey));
					}
				}
			}

			// Details are applied only when the import carries them and a stored row exists.
			if (item.Details != null)
			{
				var foundDetails = EnumTypeItemDetailsHandler.Get(foundItem.Id);

				// No details exist for this item, we do not want to create one.
				if (foundDetails == null)
				{
					return;
				}

				item.Details.SetImportValues(foundDetails);
				EnumTypeItemDetailsHandler.Update(foundDetails);
			}
		}

		/// <summary>
		/// Match order is ExternalId, then abbreviation, then title with a matching ancestor path;
		/// the first strategy that finds an item wins.
		/// </summary>
		private EnumTypeItem FindExistingItem(EnumTypeImportExportItem item, EnumTypeItem[] activeItems, string enumTypeTitle, List<string> parentTitles)
		{
			EnumTypeItem foundItem = FindFromExternalIdOrAbbreviation(item, activeItems);
			if (foundItem == null)
				foundItem = FindFromTitles(item, activeItems, enumTypeTitle, parentTitles);

			return foundItem;
		}

		private EnumTypeItem FindFromExternalIdOrAbbreviation(EnumTypeImportExportItem item, EnumTypeItem[] activeItems)
		{
			// Matching ignores case. An import element without an ExternalId is not matched by it.
			EnumTypeItem foundItem = activeItems.FirstOrDefault(i => !String.IsNullOrEmpty(item.ExternalId) && i.ExternalId?.ToLower() == item.ExternalId.ToLower());
			if (foundItem == null)
			{
				// Abbreviation matching ignores case and needs both sides non-empty. If several
				// active items share it, the first in handler order wins.
				foundItem = activeItems.FirstOrDefault(i => !String.IsNullOrEmpty(i.Abbreviation) && !String.IsNullOrEmpty(item.Abbreviation) && i.Abbreviation.ToLower() == item.Abbreviation.ToLower());
			}

			return foundItem;
		}

		private EnumTypeItem FindFromTitles(EnumTypeImportExportItem item, EnumTypeItem[] activeItems, string enumTypeTitle, List<string> parentTitles)
		{
			// The title match is exact and case-sensitive, unlike the ExternalId and abbreviation
			// matches.
			List<EnumTypeItem> results = activeItems.Where(i => i.Title == item.Title).ToList();

			if (results.Count == 0)
				return null;

			return FindFromParentTitle(activeItems, results, enumTypeTitle, parentTitles);
		}

		private EnumTypeItem FindFromParentTitle(EnumTypeItem[] activeItems, List<EnumTypeItem> results, string enumTypeTitle, List<string> parentTitles)
		{
			List<EnumTypeItem> foundItems = new List<EnumTypeItem>();

			foreach (var result in results)
			{
				if (ParentsMatch(result, activeItems, enumTypeTitle, parentTitles))
					foundItems.Add(result);
			}

			// Only a single candidate counts. Two or more items with the same title and a matching
			// path give null, so the element is created as a new item.
			if (foundItems.Count == 1)
				return foundItems.First();
			else
				return null;
		}

		/// <summary>
		/// The stored ancestry is reversed to run from the type title down to the direct parent,
		/// and it must start with the import's title path. Example: C under top-level B in type T
		/// gives [T, B], which matches [], [T] or [T, B] but not [B].
		/// </summary>
		private bool ParentsMatch(EnumTypeItem item, EnumTypeItem[] activeItems, string enumTypeTitle, List<string> parentTitles)
		{
			List<string> systemTitles = GetSystemParentTitles(item, activeItems, enumTypeTitle);

			systemTitles.Reverse();

			if (systemTitles.Count < parentTitles.Count)
				return false;

			for (int i = 0; i < parentTitles.Count; i++)
			{
				if (systemTitles[i] != parentTitles[i])
					return false;
			}

			return true;
		}

		/// <summary>
		/// Walks up ParentId through the active items, collecting each parent's title nearest
		/// first. The type title is added only if the walk reaches a top-level item; a parent
		/// missing from the active items ends the walk without it.
		/// </summary>
		private List<string> GetSystemParentTitles(EnumTypeItem item, EnumTypeItem[] activeItems, string enumTypeTitle)
		{
			List<string> titles = new List<string>();

			EnumTypeItem currentItem = item;
			while (currentItem != null && currentItem.ParentId != null)
			{
				currentItem = activeItems.FirstOrDefault(i => i.Id == currentItem.ParentId.Value);

				if (currentItem != null)
					titles.Add(currentItem.Title);
			}

			if (currentItem != null && currentItem.ParentId == null)
				titles.Add(enumTypeTitle);

			return titles;
		}

		/// <summary>
		/// Builds the item from the import element under parentId with the next priority. It is
		/// inserted without a sort key refresh, since ImportFromFile refreshes once after
		/// confirmation. A details row is always stored for the new id.
		/// </summary>
		private int CreateImportedItem(EnumTypeImportExportItem item, int? parentId)
		{
			var enumTypeItem = item.GetEnumTypeItem();
			enumTypeItem.ParentId = parentId;

			int priority = ItemsHandler.GetNextPriority(item.TypeId, parentId);
			enumTypeItem.Priority = priority;

			var details = item.GetDetailsItem();

			int id = Insert(enumTypeItem, false);

			details.EnumTypeItemId = id;
			EnumTypeItemDetailsHandler.Create(details);

			// For journal plans, a non-empty sync key must resolve to an authority with a DocId,
			// which becomes the item's requirement. A party that is not an authority raises
			// ValidationException; no match raises MissingResourceException.
			if (item.TypeId == EnumTypeConstants.JournalPlanEnumTypeId)
			{
				if (!String.IsNullOrEmpty(item.RequirementOrganizationSyncKey))
				{
					var req = EsdhPartyHandler.GetPartyFromSynchronizationKey(item.RequirementOrganizationSyncKey, CurrentUserInfo);

					if (req != null && req.IsAuthority == false)
						throw new ValidationException(
							_("The journal plan '{0}' cannot be imported, as the synchronization key '{1}' does not match an authority. Please chose a different file, or validate the synchronization key and try again.",
								item.Title, item.RequirementOrganizationSyncKey));

					if (req is { DocId: not null })
						this.OrganizationEnumTypeRequirementService.CreateRequirement(
							new CreateOrganizationEnumTypeRequirementArgs
							{
								OrganizationId = req.DocId.Value,
								EnumTypeIds = new List<long>
								{
									id
								}
							});
					
					else
						throw new MissingResourceException(
							_("There are no parties, which matches the synchronization key '{1}' for the journal plan '{0}'. Please chose a different file, or validate the synchronization key and try again.", item.Title, item.RequirementOrganizationSyncKey));
				}
			}

			return id;
		}

		/// <summary>
		/// Recursively converts each item with its details and any requirement sync key. Its
		/// children are then nested, taken from allItems by ParentId and ordered by priority.
		/// Details are read with one lookup per item.
		/// </summary>
		private List<EnumTypeImportExportItem> ConvertExportDTO(IEnumerable<EnumTypeItem> items, List<EnumTypeItem> allItems, List<OrganizationEnumTypeRequirement> allRequirements)
		{
			var list = new List<EnumTypeImportExportItem>();
			foreach (var item in items)
			{
				var details = this.EnumTypeItemDetailsHandler.Get(item.Id);
				var exportItem = EnumTypeImportExportItem.Convert(item, details);
				var requirement = allRequirements.FirstOrDefault(r => r.EnumTypeId == item.Id);

				if (requirement != null)
					exportItem.RequirementOrganizationSyncKey = requirement.OrganizationSyncKey;

				list.Add(exportItem);
				var children = allItems.Where(i => i.ParentId == item.Id).ToList();
				if (children.Count > 0)
				{
					exportItem.Items = ConvertExportDTO(children.OrderBy(e => e.Priority), allItems, allRequirements);
				}
			}

			return list;
		}

		/// <summary>
		/// Reassigns priorities 1..n in title order, then refreshes the sort key of the first
		/// item's type. Example: Gamma, Alpha, Beta become Alpha 1, Beta 2, Gamma 3. A null or
		/// empty list does nothing.
		/// </summary>
		private void SortItemsHelper(List<EnumTypeItem> enumTypeItems)
		{
			if (enumTypeItems == null || enumTypeItems.Count == 0)
				return;

			List<EnumTypeItem> sortedItems = enumTypeItems.OrderBy(i => i.Title).ToList();

			for (int i = 0; i < sortedItems.Count; i++)
				UpdatePriorityAndSaveItem(sortedItems[i], i + 1);

			ItemsHandler.UpdateSortKey(enumTypeItems.First().TypeId);
		}

		private void UpdatePriorityAndSaveItem(EnumTypeItem item, int priority)
		{
			item.Priority = priority;
			ItemsHandler.Update(item, false);
		}

		#endregion Helpers
	}
}
