using System;
using System.Linq;
using System.Collections.Generic;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.TaskManagement;
using PrivaVia.Product.F2.Common.TaskManagement.Fields;
using PrivaVia.Cabinet.Server.Server.TaskManagement.ApprovalProcess;
using PrivaVia.Cabinet.Server.Server.Instance;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement
{
    /// <summary>
    /// Combines bulk-loaded per-task data into TaskLoadArgs for one task at a time, sharing a party
    /// type cache across all tasks of one builder.
    /// </summary>
    public class LoadTaskArgumentBuilder
    {
        private TaskGuideInstance TaskGuideInstance;
        private InfoFieldsDefinition InfoFields;
        private Lazy<VarCalculationEnvironment> LazyVarCalculationEnvironment;
        private ILookup<long, StateValidation> StateValidations;
        private ILookup<long, MailReceiver> MailReceivers;
        private IDictionary<long, TaskGuideApprovalProcess> ApprovalProcesses;
        private IDictionary<string, List<AssignedDossierDTO>> AssignedDossiers;
        private ILookup<long, BaseAction> Actions;
        private IDictionary<string, Dictionary<Guid, TaskDynamicListData>> DynamicLists;
        private IDictionary<long, TaskManagementService.XmlLayoutWithItemId> Layouts;
        private IDictionary<string, Form> Forms;
        private IDictionary<long, List<TaskDocument>> Documents;
        private IDictionary<long, List<SelfServiceTaskProperty>> SelfServiceProperties;

        private Dictionary<string, EnumTypeItem> PartyTypeCache;

        public LoadTaskArgumentBuilder(TaskGuideInstance taskGuideInstance, InfoFieldsDefinition infoFields,
            Lazy<VarCalculationEnvironment> lazyVarCalculationEnvironment, ILookup<long, StateValidation> stateValidations, ILookup<long, MailReceiver> mailReceivers,
            IDictionary<long, TaskGuideApprovalProcess> approvalProcesses,
            IDictionary<string, List<AssignedDossierDTO>> assignedDossiers, ILookup<long, BaseAction> actions,
            IDictionary<string, Dictionary<Guid, TaskDynamicListData>> dynamicLists,
            IDictionary<long, TaskManagementService.XmlLayoutWithItemId> layouts,
            IDictionary<string, Form> forms,
            IDictionary<long, List<TaskDocument>> documents,
            IDictionary<long, List<SelfServiceTaskProperty>> selfServiceProperties)
        {
            TaskGuideInstance = taskGuideInstance;
            InfoFields = infoFields;
            LazyVarCalculationEnvironment = lazyVarCalculationEnvironment;
            StateValidations = stateValidations;
            MailReceivers = mailReceivers;
            ApprovalProcesses = approvalProcesses;
            AssignedDossiers = assignedDossiers;
            Actions = actions;
            DynamicLists = dynamicLists;
            Layouts = layouts;
            Forms = forms;
            Documents = documents;
            SelfServiceProperties = selfServiceProperties;

            // One cache per builder, handed to every TaskLoadArgs it produces, so party types are
            // looked up once per load.
            PartyTypeCache = new Dictionary<string, EnumTypeItem>();
        }

        /// <summary>
        /// Populate the TaskLoadArgs with the data that was selected previously.
        ///
        /// The bulk loaded dicts should in theory contain all keys in their respective collections
        /// (i.e. all tasks and their task items), and we have no cached data by default, so a exception here might mean
        /// that the calling services failed to load the data.
        /// 
        /// The ugly parts are:
        /// * AssignedDossiers can be null (if a saved, but not filled out page 
        /// * Layouts can be empty (if the page is not the active page (or never active))
        ///
        /// Should not just assume before access.
        /// </summary>
        public TaskLoadArgs GetTaskLoadArgs(Task t)
        {
            // Lookups return an empty sequence for a missing key, but the dictionaries used below
            // throw KeyNotFoundException instead.
            var defaultLoadArgs = TaskLoadArgs.Default(TaskGuideInstance, InfoFields, Actions[t.Id], PartyTypeCache, LazyVarCalculationEnvironment);

            // Apply StateValidations
            var withStateValidations = defaultLoadArgs.WithStateValidations(StateValidations[t.Id].ToList());

            // Apply MailReceivers
            var withMailReceivers = withStateValidations.WithMailReceivers(MailReceivers[t.Id].ToList());

            // Apply ApprovalProcess
            var withApprovalProcess = withMailReceivers.WithApprovalProcess(ApprovalProcesses[t.Id]);

            // Apply AssignedDossiers
            List<AssignedDossierDTO> assignedDossiers;
            // A blank ItemKey gets an empty list; otherwise the key must be present in
            // AssignedDossiers, though its value may be null.
            if (!string.IsNullOrWhiteSpace(t.ItemKey))
                assignedDossiers = AssignedDossiers[t.ItemKey] ?? new List<AssignedDossierDTO>();
            else
                assignedDossiers = new List<AssignedDossierDTO>();

            var withAssignedDossiers = withApprovalProcess.WithAssignedDossiers(assignedDossiers);

            // Apply DynamicLists
            var withDynamicListData =
                withAssignedDossiers.WithDynamicListData((!string.IsNullOrWhiteSpace(t.ItemKey) ? DynamicLists[t.ItemKey] : null) ?? new Dictionary<Guid, TaskDynamicListData>());

            // Apply Layouts
            var withLayouts = withDynamicListData.WithLayouts(Layouts);

            // Layouts and forms are passed whole rather than per task.
            var withForms = withLayouts.WithForms(Forms);

            // Apply Documents
            var withDocuments = withForms.WithDocuments(Documents[t.Id] ?? new List<TaskDocument>());
            
            // Apply SelfServiceProperties
            var withSelfServiceProperties = withDocuments.WithSelfServiceProperties(SelfServiceProperties[t.Id] ?? new List<SelfServiceTaskProperty>());

            return withSelfServiceProperties;
        }
    }
}
