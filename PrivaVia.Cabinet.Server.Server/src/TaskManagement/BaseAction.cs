/*
 * Persistent task guide action that belongs either to a task guide item or to a task guide, and
 * carries its item actions and state validations. A new action is built from parsed definitions,
 * gets its parent through RegisterExternals and copies the parent id into its foreign keys with
 * RegisterForeignKeys. CompleteSave then stores its item actions and validations under its own Id.
 * On load, CompleteLoad picks its validations out of a lookup keyed by action id.
 */
using PrivaVia.Castle;
using PrivaVia.Cabinet.Server.Server.TaskManagement.ClassHierarchyUtility;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Definitions;
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Product.F2.Common.TaskManagement;
using PrivaVia.Product.F2.Common;
using PrivaVia.Utility;
using CuttingEdge.Conditions;
using System.Linq;
using System.Collections.Generic;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement
{
     /// <summary>
    /// This class handles actions
    /// </summary>
    [Relation("TaskGuideBaseAction")]
    public class BaseAction : IClassHierarchyBase
    {
        #region Properties

        [Mapping(Field.ObjectRelation)]
        public ICurrentUserService CurrentUserService
        {
            get
            {
                // Resolved from the container on every read and not cached, so the service
                // registered at call time is the one used.
                return ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>();
            }
        }

        protected ICurrentUserInformation CurrentUserInformation { get { return CurrentUserService.Context; } }

        protected EsdhUserInfo CurrentUserInfo { get { return CurrentUserInformation.CurrentUserInfo; } }

        [Mapping(PrimaryKeyAutoIncrement = true)]
        public long Id { get; protected set; }

        /// <summary>
        /// Filled only by RegisterForeignKeys from the parent object; after that call exactly one
        /// of this and TaskGuide_Id has a value.
        /// </summary>
        public long? TaskGuideTaskItem_Id { get; protected set; }

        public long? TaskGuide_Id { get; protected set; }

        public string Title { get; protected set; }

        public string Visible { get; protected set; }

        public string Description { get; protected set; }

        public string Name { get; protected set; }
        
        public string RecordType { get; protected set; }

        public string ButtonText { get; protected set; }

        public string ReferencedActionName { get; protected set; }

        [Mapping(Field.ObjectRelation)]
        public TaskGuideItem TaskGuideItem_Parent { get; protected set; }

        [Mapping(Field.ObjectRelation)]
        public TaskGuide TaskGuide_Parent { get; protected set; }

        [Mapping(Field.ObjectRelation)]
        public List<ItemAction> ItemActions { get; set; }

        [Mapping(Field.ObjectRelation)]
        public List<StateValidation> Validations { get; set; }

        #endregion

        public BaseAction() 
        { 
        }

        public BaseAction(string title, string visible, string description, List<ItemAction> itemActions, string name, List<ValidationBaseDefinition> validations, string recordType, string buttonText)
        {
            // Only the title is checked: a null or blank title throws, and the other values may be
            // null.
            Condition.Requires(title, "title").IsNotNullOrWhiteSpace();

            Title = title;
            Visible = visible;
            Description = description;
            ItemActions = itemActions;
            Name = name;
            RecordType = recordType;
            // A null validation list becomes an empty one, and each definition is turned into a
            // state validation in the task action context.
            Validations = (validations ?? new List<ValidationBaseDefinition>()).Select(v => v.CreateStateValidation(StateValidationContextEnum.TaskAction)).ToList();
            Validations.ForEach(sv => sv.RegisterExternals(this));
            ButtonText = buttonText;
        }

        public void RegisterExternals(TaskGuideItem parent)
        {
            // Setting one parent clears the other, which keeps the rule RegisterForeignKeys
            // checks, that exactly one parent is present.
            TaskGuideItem_Parent = parent;
            TaskGuide_Parent = null;
            Validations.ForEach(sv => sv.RegisterExternals((Task)parent));
        }

        public void RegisterExternals(TaskGuide parent)
        {
            TaskGuide_Parent = parent;
            TaskGuideItem_Parent = null;
        }

        public void RegisterForeignKeys()
        {
            // Passes only when exactly one of the two parents is set; both null or both set throw.
            Condition.Requires(!(TaskGuideItem_Parent == null == (TaskGuide_Parent == null)), "unique foreign key")
                .IsTrue();
            // For example, an item parent with Id 7 gives TaskGuideTaskItem_Id 7 and TaskGuide_Id
            // null.
            TaskGuideTaskItem_Id = TaskGuideItem_Parent?.Id;
            TaskGuide_Id = TaskGuide_Parent?.Id;
        }

        public void RegisterActionReference(string referencedActionName)
        {
            ReferencedActionName = referencedActionName;
        }

        public virtual void CompleteLoad(object args)
        {
            // The lookup indexer yields an empty sequence for an Id with no entries, so such an
            // action gets an empty list; any other args sets the validations to null.
            if (args is ILookup<long, StateValidation> validations)
                Validations = validations[Id].Where(sv => sv.Context == StateValidationContextEnum.TaskAction).ToList();
            else
                Validations = null;
        }

        //args should be a SaveArgs
        public virtual void CompleteSave(object args)
        {
            // Don't forget to save all sub entities
            if (ItemActions != null && ItemActions.Any())
            {
                var actionHandler = new ItemActionHandler();

                foreach (var a in ItemActions)
                {
                    // Each item action is keyed to this action's Id before it is saved.
                    a.RegisterForeignKeys(Id);
                    actionHandler.Save(a);
                }
            }

            // Validations are stored only when args is a SaveArgs, because the validator
            // references come from its StateValidators.
            if (Validations.Count > 0 && args is SaveArgs saveArgs)
            {
                var validationHandler = new StateValidationHandler();

                foreach (var sv in Validations)
                {
                    // Each validation resolves its validator from the supplied validators using
                    // this action's record type, then sets its own foreign keys before it is
                    // saved.
                    sv.RegisterValidatorReference(saveArgs.StateValidators, RecordType);
                    sv.RegisterForeignKeys();
                    validationHandler.Save(sv);
                }
            }
        }

        public virtual void CompleteDelete()
        {
        }

        /// <summary>
        /// The new entries are saved first so the read that follows includes them. With an item key
        /// only that task's entries are returned; with a null key, all entries of the task guide
        /// instance are returned. Each entry becomes a DTO built with the guide's key and
        /// localizer.
        /// </summary>
        protected static List<ActionLogEntryDTO> SaveAndRetreiveResultLogs(long taskGuideInstanceId, string itemKey, TaskActionLogEntryHandler logEntryHandler, IEnumerable<TaskActionLogEntry> logs, TaskGuide guide)
        {
            //save new log entries
            logEntryHandler.Save(logs);
            //Retreive log
            return (itemKey != null ?
                logEntryHandler.GetLogEntriesForTask(taskGuideInstanceId, itemKey) :
                logEntryHandler.GetAllLogEntriesForTaskGuide(taskGuideInstanceId)
            )
            .Select(l => l.PopulateDTO(guide.TaskGuideKey, guide.Localize))
            .ToList();
        }

        /// <summary>
        /// Specific arguments for the save/delete of a BaseAction
        /// </summary>
        public class SaveArgs
        {
            /// <summary>
            /// Carries the state validators that CompleteSave needs to resolve validator
            /// references.
            /// </summary>
            public SaveArgs(StateValidatorsArgs stateValidators)
            {
                StateValidators = stateValidators;
            }

            public StateValidatorsArgs StateValidators { get; set; }
        }
    }
}
