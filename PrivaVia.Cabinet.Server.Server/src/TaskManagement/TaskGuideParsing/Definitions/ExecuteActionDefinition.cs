/*
 * Task guide step actions, each read from XML attributes, that pair a log category with one call
 * on ITaskExecutor. A caller asks GetLogType for the category to log under and calls DoAction with
 * the step's task id or item key. DoAction hands the definition itself to the executor, so any
 * attributes it read from the guide (IgnoreErrors, ActionName) reach the executor with the call.
 * The executor's ICheckTransactionalComplete comes back unchanged. The only state is these
 * attributes.
 */
using System.Xml.Serialization;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideValidating;
using PrivaVia.F2.UIRules.Utility;
using PrivaVia.Linq;
using PrivaVia.Product.F2.Common.TaskManagement;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Definitions
{
    /// <summary>
    /// Base of step actions; each subclass gives its log type and passes the call on to the
    /// matching executor method.
    /// </summary>
    public abstract class ExecuteActionDefinition
    {
        /// <summary>
        /// XmlSerializer leaves this false when the attribute is missing from the guide; the
        /// executor receives the whole definition, so it can read the flag.
        /// </summary>
        [XmlAttribute("IgnoreErrors")]
        public bool IgnoreErrors { get; set; }

        public abstract TaskGuideLogType GetLogType();
        /// <summary>
        /// taskId may be null; the executor then works from itemKey.
        /// </summary>
        public abstract ICheckTransactionalComplete DoAction(long? taskId, string itemKey, ExecuteStepResult stepResult, ITaskExecutor executor);
    }
    /// <summary>
    /// ObsoleteCreateFormDefinition derives from this class, so both its log type and its executor
    /// call come from here.
    /// </summary>
    public class ExecuteTaskDefinition : ExecuteActionDefinition
    {
      
        public override TaskGuideLogType GetLogType()
        {
            return TaskGuideLogType.Execute;
        }

        public override ICheckTransactionalComplete DoAction(long? taskId, string itemKey, ExecuteStepResult stepResult, ITaskExecutor executor)
        {
            // Passing this rather than single values lets the executor read every attribute of the
            // definition.
            return executor.ExecuteTaskAction(taskId, itemKey, this, stepResult);
        }
    }

    public class CompleteTaskDefinition : ExecuteActionDefinition
    {
        public override TaskGuideLogType GetLogType()
        {
            return TaskGuideLogType.Complete;
        }

        public override ICheckTransactionalComplete DoAction(long? taskId, string itemKey, ExecuteStepResult stepResult, ITaskExecutor executor)
        {
            return executor.CompleteTaskAction(taskId, itemKey, this, stepResult);
        }
    }

    public class UnCompleteTaskDefinition : ExecuteActionDefinition
    {
        
        public override TaskGuideLogType GetLogType()
        {
            return TaskGuideLogType.UnComplete;
        }

        public override ICheckTransactionalComplete DoAction(long? taskId, string itemKey, ExecuteStepResult stepResult, ITaskExecutor executor)
        {
            return executor.UnCompleteTaskAction(taskId, itemKey, this, stepResult);
        }
    }

    public class ExecuteActionTaskActionDefinition : ExecuteActionDefinition
    {
        /// <summary>
        /// Reaches the executor only through the definition passed in DoAction; the XML attribute
        /// leaves it null when missing.
        /// </summary>
        [XmlAttribute("ActionName")]
        public string ActionName { get; set; }

        public override TaskGuideLogType GetLogType()
        {
            return TaskGuideLogType.Action;
        }

        public override ICheckTransactionalComplete DoAction(long? taskId, string itemKey, ExecuteStepResult stepResult, ITaskExecutor executor)
        {
            return executor.ExecuteActionTaskAction(taskId, itemKey, this, stepResult);
        }
    }

    public class DeleteReplyLinkDefinition : ExecuteActionDefinition
    {
        public override TaskGuideLogType GetLogType()
        {
            return TaskGuideLogType.DeleteReplyKey;
        }

        /// <summary>
        /// Logged as DeleteReplyKey, while the executor method it calls is DeleteReplyLinkAction.
        /// </summary>
        public override ICheckTransactionalComplete DoAction(long? taskId, string itemKey, ExecuteStepResult stepResult, ITaskExecutor executor)
        {
            return executor.DeleteReplyLinkAction(taskId, itemKey, this, stepResult);
        }
    }

    /// <summary>
    /// Carries no behaviour of its own, so it runs exactly like ExecuteTaskDefinition and logs as
    /// ExecuteTask.
    /// </summary>
    public class ObsoleteCreateFormDefinition : ExecuteTaskDefinition
    {
        
    }
}
