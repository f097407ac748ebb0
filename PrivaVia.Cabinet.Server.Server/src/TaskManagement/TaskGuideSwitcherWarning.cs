/*
 * Warnings about a task guide item during a switch, identified by ItemKey; the changed-data-source
 * warning records the old and new task and builds its message from whether each one has a data
 * source.
 */
using System.Threading.Tasks;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement
{
    public abstract class TaskGuideSwitcherWarning
    {
        public string ItemKey { get; set; }

        public TaskGuideSwitcherWarning()
        {
        }
    }

    public class TaskGuideSwitcherChangedDataSourceWarning : TaskGuideSwitcherWarning
    {
        public Task OldTask { get; set; }

        public Task NewTask { get; set; }

        public TaskGuideSwitcherChangedDataSourceWarning(Task oldTask, Task newTask)
        {
            // The key is taken from the old task, so oldTask must not be null.
            this.ItemKey = oldTask.ItemKey;
            this.OldTask = oldTask;
            this.NewTask = newTask;
        }

        private string HasDataSourceMessage(Task task)
        {
            return task.HasDataSource ? "DataSource" : "no DataSource";
        }

        public override string ToString()
        {
            return $"Could not transfer type specific data for ItemKey '{ItemKey}': Old task has {HasDataSourceMessage(OldTask)} - New task has {HasDataSourceMessage(NewTask)}";
        }
    }
}
