/*
 * Persists and loads a task's approval process as a tree of rows: a process per task, its steps,
 * each step's approvers, and each approver's party references. Entities built from parsed
 * definitions carry expression strings. TaskGuideApprovalProcessService writes the tree top-down,
 * stamping each child with its parent's generated key through RegisterForeignKeys just before the
 * child is created. Reads rebuild the same tree level by level, and deletion walks it bottom-up so
 * children go before their parents. Party references hang off an approver through a CorrelationId
 * built from the approver's Id rather than a foreign-key column.
 */
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Definitions;
using PrivaVia.Database.Generic;
using SECS = PrivaVia.Product.F2.Common.F2Subscriptions.ApprovalProcess.SubscribedToApprovalProcessActions;
using System.Collections.Generic;
using System.Linq;
using PrivaVia.Linq;
using PrivaVia.Utility;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement.ApprovalProcess
{
    [Relation("TaskGuideApprovalProcess")]
    public class TaskGuideApprovalProcess
    {
        [Mapping(Field.PrimaryKey, ColumnName = "Id", PrimaryKeyAutoIncrement = true)]
        public long Id { get; protected set; }

        public long TaskGuideTask_Id { get; protected set; }

        public string Deadline { get; set; }

        public string TemplateDatabaseId { get; set; }
        public string TemplateExternalId { get; set; }

        public string Urgent { get; set; }

        public string ApprovalType { get; set; }

        public string AutoStart { get; set; }

        [Mapping(Field.ObjectRelation)]
        public List<TaskGuideApprovalProcessStep> Steps { get; set; }

        public TaskGuideApprovalProcess()
        { }

        /// <summary>
        /// Each optional definition element becomes its expression string, so an absent element
        /// leaves the property null; Steps is null when the definition has none.
        /// </summary>
        public TaskGuideApprovalProcess(ApprovalProcessDefinition definition)
        {
            Deadline = definition.Deadline?.GetExpression();
            TemplateDatabaseId = definition.Template?.GetExpression();
            TemplateExternalId = definition.Template?.ExternalId;
            Urgent = definition.Urgent?.GetExpression();
            ApprovalType = definition.ApprovalType?.GetExpression();
            AutoStart = definition.AutoStart?.GetExpression();
            Steps = definition.Steps?.Select(s => new TaskGuideApprovalProcessStep(s)).ToList();
        }
        
        /// <summary>
        /// Must be called before the service's Create, which stores the process row with whatever
        /// task id is set at that point.
        /// </summary>
        public void RegisterForeignKeys(long taskId)
        {
            TaskGuideTask_Id = taskId;
        }
    }

    [Relation("TaskGuideApprovalProcessApprover")]
    public class TaskGuideApprovalProcessApprover
    {
        [Mapping(Field.PrimaryKey, ColumnName = "Id", PrimaryKeyAutoIncrement = true)]
        public long Id { get; protected set; }

        public long TaskGuideApprovalProcessStep_Id { get; protected set; }

        /// <summary>
        /// Builds the key under which this approver's party references are stored and read; it
        /// depends on Id, so it only identifies the approver once Id holds the stored row's key.
        /// </summary>
        public CorrelationId GetApproverReference()
        {
            return new CorrelationId("Approver", Id);
        }

        [Mapping(Field.ObjectRelation)]
        public TaskGuidePartyReferenceSet PartySet { get; set; }

        public TaskGuideApprovalProcessApprover()
        { }

        /// <summary>
        /// A null definition or a null reference list still yields a party set, built from a null
        /// list.
        /// </summary>
        public TaskGuideApprovalProcessApprover(PartyReferenceSetDefinition partySetReferenceDef)
        {
            PartySet = new TaskGuidePartyReferenceSet(partySetReferenceDef?.PartyReferences?.Select(p => new TaskGuidePartyReference(p))?.ToList());
        }

        public void RegisterForeignKeys(long stepId)
        {
            TaskGuideApprovalProcessStep_Id = stepId;
        }
    }

    public class TaskGuideApprovalProcessService
    {
        protected GenericHandler<TaskGuideApprovalProcess> ProcessHandler { get; set; }
        protected GenericHandler<TaskGuideApprovalProcessStep> StepHandler { get; set; }
        protected GenericHandler<TaskGuideApprovalProcessApprover> ApproverHandler { get; set; }
        protected TaskGuidePartyReferenceService TaskGuidePartyReferenceService { get; set; }

        public TaskGuideApprovalProcessService()
        {
            ProcessHandler = new GenericHandler<TaskGuideApprovalProcess>();
            StepHandler = new GenericHandler<TaskGuideApprovalProcessStep>();
            ApproverHandler = new GenericHandler<TaskGuideApprovalProcessApprover>();
            TaskGuidePartyReferenceService = new TaskGuidePartyReferenceService();
        }

        /// <summary>
        /// Returns null when the task has no process; otherwise takes the first matching row and
        /// fills Steps, each step's Approvers and each approver's PartySet with further reads, one
        /// per row at each level.
        /// </summary>
        public TaskGuideApprovalProcess GetByTaskId(long taskId)
        {
            var result = ProcessHandler.Read("TaskGuideTask_Id = @param1", taskId).FirstOrDefault();
            if (result == null)
            {
                return null;
            }

            result.Steps = StepHandler.Read("TaskGuideApprovalProcess_Id = @appId", new { appId = result.Id });
            foreach (var step in result.Steps.DefaultEmpty())
            {
                step.Approvers = ApproverHandler.Read("TaskGuideApprovalProcessStep_Id = @stepId", new { stepId = step.Id });
                foreach (var approver in step.Approvers)
                {
                    approver.PartySet = TaskGuidePartyReferenceService.Get(approver.GetApproverReference());
                }
            }
            return result;
        }

        public List<TaskGuideApprovalProcess> GetByGuideId(long guideId)
        {
            // The subquery selects every task item of the guide, so this finds processes for all
            // tasks of that guide in one read.
            var processes = ProcessHandler.Read("TaskGuideTask_Id in (SELECT Id FROM TaskGuideItem WHERE TaskGuide_Id = @param1)", guideId);

            // The rows read above lack their children, so each is reloaded through GetByTaskId to
            // get the full tree.
            return processes.Select(ap => GetByTaskId(ap.TaskGuideTask_Id)).ToList();
        }

        public void Create(TaskGuideApprovalProcess approvalProcess)
        {
            // The process must be inserted first: its generated key, returned by Create, is what
            // each step is stamped with.
            var processId = (long)ProcessHandler.Create(approvalProcess);
            foreach (var step in approvalProcess.Steps)
            {
                step.RegisterForeignKeys(processId);
                var stepId = (long)StepHandler.Create(step);
                foreach (var approver in step.Approvers.DefaultEmpty())
                {
                    approver.RegisterForeignKeys(stepId);
                    ApproverHandler.Create(approver);
                    // Runs after the approver insert so that GetApproverReference reads the
                    // approver's Id as it stands after that insert.
                    foreach (var reference in approver.PartySet.PartyReferences)
                    {
                        reference.RegisterForeignKeys(approver.GetApproverReference());
                        TaskGuidePartyReferenceService.Create(reference);
                    }
                }
            }
        }

        /// <summary>
        /// Loads the full tree first, then deletes party references, approvers, steps and finally
        /// the process, each child before its parent.
        /// </summary>
        public void DeleteByGuideId(long guideId)
        {
            var processes = GetByGuideId(guideId);
            foreach (var process in processes)
            {
                foreach (var step in process.Steps)
                {
                    foreach (var approver in step.Approvers.DefaultEmpty())
                    {
                        TaskGuidePartyReferenceService.Delete(approver.PartySet);
                        ApproverHandler.Delete(approver);
                    }

                    StepHandler.Delete(step);
                }

                ProcessHandler.Delete(process);
            }
        }
    }

    [Relation("TaskGuideApprovalProcessStep")]
    public class TaskGuideApprovalProcessStep
    {
        [Mapping(Field.PrimaryKey, ColumnName = "Id", PrimaryKeyAutoIncrement = true)]
        public long Id { get; protected set; }

        public long TaskGuideApprovalProcess_Id { get; protected set; }

        public string Deadline { get; set; }

        [Mapping(Field.ObjectRelation)]
        public List<TaskGuideApprovalProcessApprover> Approvers { get; set; }

        /// <summary>
        /// Nullable, so a step whose definition yields no subscribed action is stored without one.
        /// </summary>
        public SECS? SubscribedToAction { get; set; }

        public TaskGuideApprovalProcessStep()
        { }

        /// <summary>
        /// Deadline becomes its expression string or null; each approver definition becomes an
        /// approver entity with its own party set.
        /// </summary>
        public TaskGuideApprovalProcessStep(ApprovalProcessStepDefinition definition)
        {
            Deadline = definition.Deadline?.GetExpression();
            SubscribedToAction = definition.GetSubscribedToAction();
            Approvers = definition.Approvers.Select(a => new TaskGuideApprovalProcessApprover(a)).ToList();
        }

        public void RegisterForeignKeys(long approvalProcessId)
        {
            TaskGuideApprovalProcess_Id = approvalProcessId;
        }
    }
}
