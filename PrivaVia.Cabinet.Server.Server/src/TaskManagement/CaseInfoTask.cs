using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Definitions;
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common.TaskManagement;
using System;
using System.Linq;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement
{
    /// <summary>
    /// Class used to handle CaseInfo tasks
    /// </summary>
    [Relation("TaskGuideCaseInfoTaskItem"
        , BaseTypeRelationColumn = "TaskGuideTaskItem_Id"
        )]
    public class CaseInfoTask : Task
    {
        #region Properties


        public string XamlLayout { get; protected set; }

        public string XamlMD5 { get; protected set; }

        public long? LayoutXml_Id { get; protected set; }

        [Mapping(Field.ObjectRelation)]
        public XamlDetails XamlDetails
        {
            get
            {
                return new XamlDetails
                {
                    Content = XamlLayout,
                    MD5 = XamlMD5,
                };
            }
            set
            {
                // Setting this property requires a non-null value; it is rebuilt on every get, so
                // changes to the returned object are lost.
                this.XamlLayout = value.Content;
                this.XamlMD5 = value.MD5;
            }
        }

        [Mapping(Field.ObjectRelation)]
        public XmlDBDetails LayoutXml { get; protected set; }

        #endregion

        /// <summary>
        /// Basic constructor
        /// </summary>
        public CaseInfoTask()
            : base()
        {
        }
        
        /// <summary>
        /// Costructor from a definition
        /// </summary>
        /// <param name="args"></param>
        public CaseInfoTask(TaskConstructorArgs args)
            : base(args)
        {
            CaseInfoTaskDefinition ciDefinition = (CaseInfoTaskDefinition)args.TaskDefinition;
            // The layout is only set here; it gets its database id in SaveFilesAndRegisterIds.
            this.LayoutXml = ciDefinition.LayoutXml;
        }

        /// <summary>
        /// Save all used files and register the ids
        /// </summary>
        public override void SaveFilesAndRegisterIds()
        {
            base.SaveFilesAndRegisterIds();

            //we'll create new XML if it doesn't exist
            XmlDBHandler<LayoutXml> xmlHandler = new XmlDBHandler<LayoutXml>();

            //xaml
            //xaml id
            LayoutXml_Id = xmlHandler.FindOrCreateXml(this.LayoutXml);
        }

        /// <summary>
        /// Load a task from the database
        /// </summary>
        /// <param name="args"></param>
        public override void Load(TaskLoadArgs args)
        {
            base.Load(args);

            //xaml
            //we may not have a chosen valid file, check if the id is equal to 0
            if (LayoutXml_Id.HasValue && args.Layouts.TryGetValue(LayoutXml_Id.Value, out var output))
            {
                this.LayoutXml = new XmlDBDetails
                {
                    Content = output.Layout,
                    Md5 = output.MD5,
                };
            }
        }

        /// <summary>
        /// Helper to construct an Item DTO of approprite type.
        /// </summary>
        /// <returns></returns>
        public override TaskDTO CreateDTO()
        {
            return new CaseInfoTaskDTO()
            {
                TaskTypeName = "CaseInfo"
            };
        }

        /// <summary>
        /// Populate the UI DTO for the simpleTask
        /// </summary>
        /// <param name="item"></param>
        public override void PopulateDTO(TaskGuideItemDTO item, PopulateTaskGuideItemDTOArgs args)
        {
            base.PopulateDTO(item, args);

            var ciItem = (CaseInfoTaskDTO)item;
            var handler = new XmlDBHandler<LayoutXml>();

            // Set layout
            ciItem.XamlDetails = XamlDetails;
            // With no layout the body is null, and the action references below are extracted from
            // that null.
            ciItem.BodyLayoutXml = this.LayoutXml?.Content;

            // Set Ruby scripts (dev/debug mode only)
            if (TaskManagementAppSettings.RubyDebugEnabled(null, args.GuideInstance.CaseNodeId))
            {
                var itemActionHandler = new ItemActionHandler();

                var actionReferences = args.ActionReferenceExtractor(ciItem.BodyLayoutXml);
                var referencedActions = itemActionHandler.GetRecursiveFromTaskActions(
                    taskActionIds: actionReferences.Select(ar => ar.Id)
                        .Distinct()
                        .ToList());

                Func<ItemAction, string> getActionOwnerName = (ItemAction ia) =>
                {
                    // First assumes every source id belongs to a direct reference; an action
                    // without one throws.
                    var ar = actionReferences.First(ar => ar.Id == ia.Source_Id);
                    return ar.IsWebPushAction
                        ? (ia.TargetType == ActionTargetType.Case ? "CaseAction" : "RelatedItemAction") + $" for \"{ia.ExecutedOn}\" in main layout"
                        : "Action \"" + ar.Title + "\" in main layout";
                };

                // Set Ruby debug
                ciItem.RubyDebug = GetRubyScripts(
                    ciItem.RubyDebug,
                    referencedActions,
                    getActionOwnerName,
                    actionReferences
                );
            }
        }
    }
}
