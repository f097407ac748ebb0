using PrivaVia.Cabinet.Server.Server.TaskManagement.ApprovalProcess;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.TaskManagement;
using PrivaVia.Product.F2.Common.TaskManagement.Fields;
using System.Collections.Generic;
using System.Linq;
using System;
using PrivaVia.Cabinet.Server.Server.Instance;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement
{
    /// <summary>
    /// Helper struct which contains objects potentially required while loading a taskguide.
    /// </summary>
    public struct TaskLoadArgs
    {
        /// <summary>
        /// The TaskGuideInstance in question
        /// </summary>
        public TaskGuideInstance GuideInstance { get; private set; }

        /// <summary>
        /// The info fields of the TaskGuide
        /// </summary>
        public InfoFieldsDefinition InfoFields { get; private set; }

        /// <summary>
        /// Lazy calculation environment
        /// </summary>
        public Lazy<VarCalculationEnvironment> LazyVarCalculationEnvironment { get; private set; }


        /// <summary>
        /// The state validations of the TaskGuide
        /// </summary>
        public List<StateValidation> StateValidations { get; private set; }

        /// <summary>
        /// The mail receivers of the TaskGuide
        /// </summary>
        public List<MailReceiver> MailReceivers { get; private set; }

        /// <summary>
        /// The approval process of the TaskGuide
        /// </summary>
        public TaskGuideApprovalProcess ApprovalProcess { get; private set; }

        /// <summary>
        /// Dossiers assigned to the TaskGuide
        /// </summary>
        public List<AssignedDossierDTO> AssignedDossiers { get; private set; }

        /// <summary>
        /// Actions of the TaskGuide
        /// </summary>
        public List<BaseAction> Actions { get; private set; }

        /// <summary>
        /// Layouts of the TaskGuide
        /// </summary>
        public IDictionary<long, TaskManagementService.XmlLayoutWithItemId> Layouts { get; private set; }

        /// <summary>
        /// Forms of the TaskGuide
        /// </summary>
        public IDictionary<string, Form> Forms { get; private set; }

        /// <summary>
        /// Documents of the TaskGuide
        /// </summary>
        public List<TaskDocument> Documents { get; private set; }

        /// <summary>
        /// Dynamic list data of the TaskGuide
        /// </summary>
        public Dictionary<Guid, TaskDynamicListData> DynamicListData { get; private set; }

        /// <summary>
        /// The self service properties of the TaskGuide
        /// </summary>
        public List<SelfServiceTaskProperty> SelfServiceProperties { get; private set; }

        /// <summary>
        /// Cached party types (ourselves!)
        /// </summary>
        private Dictionary<string, EnumTypeItem> PartyTypes { get; set; }

        #region Builder methods

        /// <summary>
        /// Add a list of stateValidations
        /// </summary>
        public TaskLoadArgs WithStateValidations(List<StateValidation> stateValidations)
        {
            // TaskLoadArgs is a struct, so every With method changes only the copy it runs on and
            // returns that copy. Callers must use the returned value, for example args =
            // args.WithForms(f). Calling args.WithForms(f) on its own changes nothing that the
            // caller can see.
            StateValidations = stateValidations;
            return this;
        }

        /// <summary>
        /// Add a list of mailReceivers
        /// </summary>
        public TaskLoadArgs WithMailReceivers(List<MailReceiver> mailReceivers)
        {
            MailReceivers = mailReceivers;
            return this;
        }

        /// <summary>
        /// Add an approvalProcess
        /// </summary>
        public TaskLoadArgs WithApprovalProcess(TaskGuideApprovalProcess approvalProcess)
        {
            // Passing null here is allowed and is the same as the default set by the constructor.
            ApprovalProcess = approvalProcess;
            return this;
        }

        /// <summary>
        /// Add a list of assigned dossiers
        /// </summary>
        public TaskLoadArgs WithAssignedDossiers(List<AssignedDossierDTO> assignedDossiers)
        {
            // Unlike the other lists, AssignedDossiers starts as null, so readers must handle null
            // when this is never called.
            AssignedDossiers = assignedDossiers;
            return this;
        }

        /// <summary>
        /// Add a list of dynamic list data
        /// </summary>
        public TaskLoadArgs WithDynamicListData(Dictionary<Guid, TaskDynamicListData> dynamicListData)
        {
            DynamicListData = dynamicListData;
            return this;
        }

        /// <summary>
        /// Add a list of layouts
        /// </summary>
        public TaskLoadArgs WithLayouts(IDictionary<long, TaskManagementService.XmlLayoutWithItemId> layouts)
        {
            Layouts = layouts;
            return this;
        }

        /// <summary>
        /// Add a list of forms
        /// </summary>
        public TaskLoadArgs WithForms(IDictionary<string, Form> forms)
        {
            Forms = forms;
            return this;
        }

        /// <summary>
        /// Add a list of documents
        /// </summary>
        public TaskLoadArgs WithDocuments(List<TaskDocument> documents)
        {
            Documents = documents;
            return this;
        }

        /// <summary>
        /// Add a list of self service properties
        /// </summary>
        public TaskLoadArgs WithSelfServiceProperties(List<SelfServiceTaskProperty> selfServiceProperties)
        {
            SelfServiceProperties = selfServiceProperties;
            return this;
        }

        #endregion

        /// <summary>
        /// Creates a new Instance with default values for all fields except the mandatory ones
        /// </summary>
        /// <param name="taskGuideInstance">TaskGuideInstance in question</param>
        /// <param name="infoFields">Infofields description in use</param>
        /// <param name="actions">Actions for this taskguide</param>
        /// <param name="partyTypeCache">A cache dictionary, required due to inability to query party types during load</param>
        public TaskLoadArgs(TaskGuideInstance taskGuideInstance, InfoFieldsDefinition infoFields, IEnumerable<BaseAction> actions, Dictionary<string, EnumTypeItem> partyTypeCache, Lazy<VarCalculationEnvironment> lazyVarCalculationEnvironment = null)
        {
            // PartyTypes is the only field that is not new per instance. Copies of this struct
            // share the caller's cache dictionary, so a lookup stored through one copy is seen by
            // all of them and by the caller.
            GuideInstance = taskGuideInstance;
            InfoFields = infoFields;
            StateValidations = new List<StateValidation>(0);
            MailReceivers = new List<MailReceiver>(0);
            ApprovalProcess = null;
            AssignedDossiers = null;
            // Actions is enumerated right away, so a null actions argument throws here. The list
            // is built once and is not affected by later changes to the source.
            Actions = actions.ToList();
            DynamicListData = new Dictionary<Guid, TaskDynamicListData>();
            Layouts = new Dictionary<long, TaskManagementService.XmlLayoutWithItemId>();
            Forms = new Dictionary<string, Form>();
            Documents = new List<TaskDocument>();
            SelfServiceProperties = new List<SelfServiceTaskProperty>();
            PartyTypes = partyTypeCache;
            // When no environment is supplied, a new TaskManagementService builds a lazy one.
            // Because it is Lazy, the cost is paid only if something reads Value.
            LazyVarCalculationEnvironment = lazyVarCalculationEnvironment ?? new TaskManagementService().GetLazyVarCalculationEnvironment(taskGuideInstance, infoFields);
        }

        /// <summary>
        /// Creates a new Instance with default values for all fields except the mandatory ones
        /// </summary>
        /// <param name="taskGuideInstance">TaskGuideInstance in question</param>
        /// <param name="infoFields">Infofields description in use</param>
        /// <param name="actions">Actions for this taskguide</param>
        /// <param name="partyTypeCache">A cache dictionary, required due to inability to query party types during load</param>
        public static TaskLoadArgs Default(TaskGuideInstance taskGuideInstance, InfoFieldsDefinition infoFields, IEnumerable<BaseAction> actions, Dictionary<string, EnumTypeItem> partyTypeCache, Lazy<VarCalculationEnvironment> lazyVarCalculationEnvironment = null) => new TaskLoadArgs(taskGuideInstance, infoFields, actions, partyTypeCache, lazyVarCalculationEnvironment);

        /// <summary>
        /// Gets the type of a party, based on the ItemKey.
        /// Will attempt lookup via PartyTypeCache first, if not found will use the provided lookup method.
        /// Will cache the result for later use via PartyTypeCache.
        /// If partyTypeItemKey is null, this method will return null.
        /// </summary>
        /// <param name="partyType">Current partyType</param>
        /// <param name="lookupMethod">Method to lookup a EnumTypeItem</param>
        /// <returns></returns>
        public EnumTypeItem GetOrLookupPartyType(string partyType, System.Func<string, EnumTypeItem> lookupMethod)
        {
            // A null key returns before the cache is touched, because Dictionary lookups reject a
            // null key.
            if (partyType == null)
                return null;

            // PartyTypes must not be null here, or this throws. A struct made with
            // default(TaskLoadArgs) leaves it null.
            if (!PartyTypes.TryGetValue(partyType, out var result))
            {
                // A null result from the lookup is cached as well, so the same key is never looked
                // up twice, even when nothing was found.
                result = lookupMethod(partyType);
                PartyTypes[partyType] = result;
            }

            return result;
        }
    }
}
