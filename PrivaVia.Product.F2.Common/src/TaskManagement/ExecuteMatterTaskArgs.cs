/*
 * Task execution arguments for a matter task, adding the matter action to run and an optional
 * record guid.
 */
using System.Xml.Serialization;

namespace PrivaVia.Product.F2.Common.TaskManagement
{
    public class ExecuteMatterTaskArgs : ExecuteTaskArgs
    {
        public ExecuteMatterActions Action { get; set; }
        public Guid? RecordGuid { get; set; }

        public ExecuteMatterTaskArgs()
        {
        }

        /// <summary>
        /// Copies only TaskId, AdditionalInfo and DisallowEditingCase, so CaseNodeId and
        /// SuppressAlerts keep their defaults (0 and false).
        /// </summary>
        public ExecuteMatterTaskArgs(ExecuteTaskArgs args)
        {
            this.TaskId = args.TaskId;
            this.AdditionalInfo = args.AdditionalInfo;
            this.DisallowEditingCase = args.DisallowEditingCase;
        }
    }
}
