using PrivaVia.Functional;

namespace PrivaVia.Product.F2.Common.TaskManagement
{
    /// <summary>
    /// A node in the process tree that holds tasks and child processes.
    /// </summary>
    public class ProcessDTO : TaskGuideItemDTO
    {
        public ProcessDTO[] Processes { get; set; }
        public bool ContainsProcesses { get { return this.Processes != null && this.Processes.Length > 0; } }

        public TaskDTO[] Tasks { get; set; }
        public bool ContainsTasks { get { return this.Tasks != null && this.Tasks.Length > 0; } }

        public string ProcessTitle { get; set; }
        public bool HasProcessTitle { get { return !string.IsNullOrWhiteSpace(this.ProcessTitle); } }

        public AutoNavigateEnum? AutoNavigate { get; set; }

        /// <summary>
        /// Replaces the task with the same Id, searching depth first. The first match wins, and the
        /// method returns false when the task is not found.
        /// </summary>
        public bool SetTask(TaskDTO task)
        {
            //If the Process has tasks then try to find it by id and assign
            var taskIndex = this.Tasks != null ? System.Array.FindIndex(this.Tasks, t => t.Id == task.Id) : -1;
            if (taskIndex != -1)
            {
                this.Tasks[taskIndex] = task;
                return true;
            }

            //If the task wasnt in this process (or the process has no tasks) then look in the child processes
            if (this.Processes != null)
            {
                foreach (var child in this.Processes)
                {
                    if (child.SetTask(task))
                        return true;
                }
            }
            //Not found in any child processes either
            return false;
        }
    }
}
