/*
 * Represents one item of a task guide as a mapped TaskGuideItem row, built from a parsed item
 * definition and later written and read back together with its item actions and links. The
 * constructor validates the definition and gathers item actions from several parts of it. The
 * members expect an order of calls. RegisterForeignKeys needs Guide, which CalculateTreeValues
 * sets, and Save needs this item's stored Id because the child actions and links are keyed by it.
 * Load restores the header layout from preloaded layouts, and PopulateDTO merges the item with
 * per-case state into a DTO.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Definitions;
using PrivaVia.Castle;
using PrivaVia.Database.Generic;
using PrivaVia.ErrorHandling;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Product.F2.Common.TaskManagement;
using PrivaVia.Utility;
using CuttingEdge.Conditions;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement
{
    [Relation("TaskGuideItem")]
    public class TaskGuideItem
    {
        /// <summary>
        /// Resolved from the container on every access rather than held. It is marked Ignored so
        /// the mapper does not treat it as a column; the two properties below read through it each
        /// time they are used.
        /// </summary>
        [Mapping(Field.Ignored)]
        public ICurrentUserService CurrentUserService =>
            ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>();

        protected ICurrentUserInformation CurrentUserInformation => CurrentUserService.Context;

        protected EsdhUserInfo CurrentUserInfo => CurrentUserInformation.CurrentUserInfo;

        [Mapping(field: Field.PrimaryKey, PrimaryKeyAutoIncrement = true)]
        public Int64 Id { get; protected set; }

        public Int64 TaskGuide_Id { get; protected set; }

        public Int64? Parent_Id { get; protected set; }

        public string ItemKey { get; protected set; }

        public string Title { get; protected set; }

        public string TaskTitle { get; protected set; }

        public string Description { get; protected set; }

        public string Introduction { get; protected set; }

        public String DescriptionDocumentId { get; protected set; }

        public string XamlHeaderLayout { get; protected set; }

        public string XamlHeaderMD5 { get; protected set; }

        public Int64? HeaderLayoutXml_Id { get; protected set; }

        public int TreeLevel { get; protected set; }

        public int TreeLeft { get; protected set; }

        public int TreeRight { get; protected set; }

        public string ExternalMessage { get; protected set; }
        
        public string Visible { get; protected set; }

        /// <summary>
        /// Filled by the constructor. It is not a column: Save writes each entry through
        /// ItemActionHandler.
        /// </summary>
        [Mapping(Field.Ignored)]
        public List<ItemAction> ItemActions { get; set; }

        [Mapping(Field.Ignored)]
        public IEnumerable<Link> LinkList
        {
            get { return Links; }
        }

        [Mapping(Field.Ignored)]
        public IHaveTaskGuideId Guide { get; set; }

        [Mapping(Field.Ignored)]
        public TaskGuideItem Parent { get; set; }

        /// <summary>
        /// Packs the two header columns into one XamlDetails. The getter returns a new object on
        /// each read, so changing its members does not change the item. Setting null clears both
        /// columns.
        /// </summary>
        [Mapping(Field.Ignored)]
        public XamlDetails XamlHeaderDetails
        {
            get { return new XamlDetails {Content = XamlHeaderLayout, MD5 = XamlHeaderMD5}; }
            set
            {
                if (value == null)
                {
                    this.XamlHeaderLayout = null;
                    this.XamlHeaderMD5 = null;
                }
                else
                {
                    this.XamlHeaderLayout = value.Content;
                    this.XamlHeaderMD5 = value.MD5;
                }
            }
        }

        [Mapping(Field.Ignored)]
        public XmlDBDetails HeaderLayoutXml { get; protected set; }

        [Mapping(Field.Ignored)]
        protected List<Link> Links { get; set; }

        public TaskGuideItem()
        {
        }

        /// <summary>
        /// Requires a non-null definition with a non-empty Title and a non-null Links sequence.
        /// ItemActions are gathered in a fixed order: related item actions first, then actions
        /// nested in a web push or action task definition, then the single CaseAction, then each
        /// entry of CaseActions.
        /// </summary>
        public TaskGuideItem(TaskGuideItemConstructorArgs args)
        {
            Condition.Requires(args, nameof(args)).IsNotNull();
            Condition.Requires(args.TaskGuideItemDefinition, nameof(args.TaskGuideItemDefinition)).IsNotNull();
            Condition.Requires(args.TaskGuideItemDefinition.Title, "title").IsNotNullOrEmpty();
            Condition.Requires(args.Links, "links").IsNotNull();

            ItemKey = args.TaskGuideItemDefinition.ItemKey;
            Title = args.TaskGuideItemDefinition.Title;
            TaskTitle = args.TaskGuideItemDefinition.TaskTitle ?? string.Empty;
            HeaderLayoutXml = args.TaskGuideItemDefinition.HeaderLayoutXml;
            ItemActions = new List<ItemAction>();

            if (args.TaskGuideItemDefinition.RelatedItemActions != null)
            {
                foreach (RelatedItemActionDefinition relatedItemActionDefinition in
                         args.TaskGuideItemDefinition.RelatedItemActions)
                {
                    try
                    {
                        // An ArgumentException thrown while resolving the target item key is
                        // rethrown as a ValidationException that names this item's key and title.
                        ActionTargetType actionTargetType =
                            args.TaskGuideDefinition.GetActionTargetType(relatedItemActionDefinition.ItemKey);

                        ItemActions.Add(new ItemAction(relatedItemActionDefinition, actionTargetType, ActionSourceType.TaskGuideItem));
                    }
                    catch (ArgumentException ex)
                    {
                        throw new ValidationException($"Invalid task referenced by item key '{ItemKey}' in task '{Title}'. {ex.Message}");
                    }
                }
            }

            // The web push type is tested first, so at most one of the two branches runs. Each web
            // push action adds its related item actions, marked to execute on the web push action,
            // and then its case action, all tagged with the action's Key.
            if (args.TaskGuideItemDefinition is WebPushTaskDefinition webPushTaskDefinition)
            {
                foreach (var action in webPushTaskDefinition.Actions)
                {
                    foreach (var relatedItemActionDefinition in action.RelatedItemActions)
                    {
                        var actionTargetType =
                            args.TaskGuideDefinition.GetActionTargetType(relatedItemActionDefinition.ItemKey);
                        ItemActions.Add(new ItemAction(relatedItemActionDefinition, actionTargetType, 
                            ActionSourceType.TaskGuideItem, actionKey:action.Key)
                            {
                                ExecutedOn = ExecuteOnActions.WebPushAction,
                            });
                    }

                    if (action.CaseAction != null)
                    {
                        ItemActions.Add(new ItemAction(action.CaseAction, ActionSourceType.TaskGuideItem, actionKey: action.Key));
                    }
                }
            }
            else if (args.TaskGuideItemDefinition is ActionTaskDefinition actionTaskDefinition)
            {
                // Only the web push entries of an action task carry actions here; OfType skips
                // every other kind of ActionTaskAction.
                foreach (var actionTaskActionDef in actionTaskDefinition.ActionTaskActions.OfType<ActionTaskWebPushDefinition>())
                {
                    foreach (var relatedItemActionDefinition in actionTaskActionDef.RelatedItemActions)
                    {
                        var actionTargetType =
                            args.TaskGuideDefinition.GetActionTargetType(relatedItemActionDefinition.ItemKey);
                        ItemActions.Add(new ItemAction(relatedItemActionDefinition, actionTargetType, 
                            ActionSourceType.TaskGuideItem, actionKey:actionTaskActionDef.Key) 
                            {
                                ExecutedOn = ExecuteOnActions.WebPushAction,
                            });
                    }
                    
                    if (actionTaskActionDef.CaseAction != null)
                    {
                        ItemActions.Add(new ItemAction(actionTaskActionDef.CaseAction, ActionSourceType.TaskGuideItem, actionKey: actionTaskActionDef.Key));
                    }
                }
            }

            if (args.TaskGuideItemDefinition.CaseAction != null)
                ItemActions.Add(new ItemAction(args.TaskGuideItemDefinition.CaseAction, ActionSourceType.TaskGuideItem));

            if (args.TaskGuideItemDefinition.CaseActions != null)
            {
                foreach (CaseActionDefinition caseActionDef in args.TaskGuideItemDefinition.CaseActions)
                    ItemActions.Add(new ItemAction(caseActionDef, ActionSourceType.TaskGuideItem));
            }

            // Copied into a list so the item keeps its own collection instead of re-enumerating
            // the caller's sequence.
            this.Links = args.Links.ToList();
            this.Visible = args.TaskGuideItemDefinition.Visible;
            this.ExternalMessage = args.TaskGuideItemDefinition.ExternalMessage;
        }

        /// <summary>
        /// Builds an id such as "TaskGuideItem-42" for item id 42.
        /// </summary>
        public static string CreateCorrelationId(long itemId)
        {
            return "TaskGuideItem-" + itemId;
        }

        /// <summary>
        /// Guide must already be set, which CalculateTreeValues does, or reading Guide.Id fails. A
        /// null Parent leaves Parent_Id null, which marks a top-level item.
        /// </summary>
        public void RegisterForeignKeys()
        {
            TaskGuide_Id = Guide.Id;
            Parent_Id = Parent?.Id;
        }

        public class SaveArgs
        {
            public StateValidatorsArgs StateValidators { get; set; }

            public SaveArgs(StateValidatorsArgs stateValidators)
            {
                this.StateValidators = stateValidators;
            }
        }

        /// <summary>
        /// Stores the id returned by XmlDBHandler&lt;LayoutXml&gt;.FindOrCreateXml for
        /// HeaderLayoutXml in HeaderLayoutXml_Id, the column that keeps the layout reference.
        /// </summary>
        public virtual void SaveFilesAndRegisterIds()
        {
            XmlDBHandler<LayoutXml> handler = new XmlDBHandler<LayoutXml>();
            HeaderLayoutXml_Id = handler.FindOrCreateXml(HeaderLayoutXml);
        }

        /// <summary>
        /// This base version only links the item to its guide and parent, and passes itself to each
        /// link as the link's owning item.
        /// </summary>
        public virtual void CalculateTreeValues(
            TaskGuide guide,
            TaskGuideItem parent,
            int level,
            ref int count)
        {
            this.Guide = guide;
            this.Parent = parent;
            foreach (Link link in Links)
                link.CalculateTreeValues(guide, this);
        }

        /// <summary>
        /// Child actions are registered with this.Id and links through their own
        /// RegisterForeignKeys, so the item row must already be stored. LinkList returns the same
        /// Links list the constructor built.
        /// </summary>
        public virtual void Save(SaveArgs args)
        {
            // Save child item actions
            ItemActionHandler itemActionHandler = new ItemActionHandler();

            foreach (var itemAction in ItemActions)
            {
                itemAction.RegisterForeignKeys(this.Id);
                itemActionHandler.Save(itemAction);
            }

            // Save child links
            LinkHandler linkHandler = new LinkHandler();

            foreach (var link in LinkList)
            {
                link.RegisterForeignKeys();
                linkHandler.Save(link);
            }
        }

        public virtual void Load(TaskLoadArgs args)
        {
            TaskManagementService.XmlLayoutWithItemId xmlLayoutWithItemId;
            // Leaves HeaderLayoutXml as it is when the item has no layout id, or when args.Layouts
            // has no entry for that id. Otherwise it rebuilds the layout from the preloaded
            // content and MD5.
            if (HeaderLayoutXml_Id != null &&
                args.Layouts.TryGetValue((long)HeaderLayoutXml_Id, out xmlLayoutWithItemId))
            {
                HeaderLayoutXml = new XmlDBDetails {Content = xmlLayoutWithItemId.Layout, Md5 = xmlLayoutWithItemId.MD5};
            }
        }

        /// <summary>
        /// Definition fields come from this item, with Title and TaskTitle localized under the
        /// guide key. Ignored and ForceVisibility come from the case's item instance, and groups,
        /// links and DerivedIgnored come from the caller's args.
        /// </summary>
        public virtual void PopulateDTO(TaskGuideItemDTO item, PopulateTaskGuideItemDTOArgs args)
        {
            item.Id = this.Id;
            item.ItemKey = this.ItemKey;
            item.Title = LocalizeForPopulateDTO(this.Title, args);
            item.TaskTitle = LocalizeForPopulateDTO(this.TaskTitle, args);
            item.XamlHeaderDetails = XamlHeaderDetails;
            item.Ignored = args.ItemInstance.Ignored;
            item.DerivedIgnored = args.DerivedIgnored;
            item.Groups = args.GroupReferences;
            item.Links = args.Links;
            item.Visible = this.Visible;
            item.ForceVisibility = args.ItemInstance.ForceVisibility;
            item.HeaderLayoutXml = this.HeaderLayoutXml?.Content;
        }

        /// <summary>
        /// Assigns a key only when none is set, as AutoItemKey- followed by a new GUID. An empty
        /// key is kept as it is, and each call made while the key is null produces a different
        /// value.
        /// </summary>
        public void EnforceItemKey()
        {
            if (this.ItemKey == null)
                this.ItemKey = $"AutoItemKey-{Guid.NewGuid()}";
        }

        protected string LocalizeForPopulateDTO(string text, PopulateTaskGuideItemDTOArgs args) =>
            TaskGuideUtility.Localize(text, args.GuideKey, args.Localize);
    }
}
