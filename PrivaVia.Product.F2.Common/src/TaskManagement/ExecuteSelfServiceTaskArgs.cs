/*
 * Task execution arguments for a self-service task, adding the self-service action and an optional
 * record guid.
 */
using System.Xml.Serialization;

namespace PrivaVia.Product.F2.Common.TaskManagement
{
    public class ExecuteSelfServiceTaskArgs : ExecuteTaskArgs
    {
        public ExecuteSelfServiceActions Action { get; set; }
        public Guid? RecordGuid { get; set; }

        public ExecuteSelfServiceTaskArgs()
        {
        }

        /// <summary>
        /// Copies only TaskId, AdditionalInfo and DisallowEditingCase from the general arguments;
        /// the remaining fields keep their defaults.
        /// </summary>
        public ExecuteSelfServiceTaskArgs(ExecuteTaskArgs args)
        {
            this.TaskId = args.TaskId;
            this.AdditionalInfo = args.AdditionalInfo;
            this.DisallowEditingCase = args.DisallowEditingCase;
        }
    }
}
