/*
 * A process node in a task-guide tree that holds child processes and tasks. CalculateTreeValues
 * walks the tree depth-first, giving each node a level, a TreeLeft before its children and a
 * TreeRight after them. ProcessHandler reads processes back sorted by that TreeLeft.
 * AddTaskGuideItems collects keyed items into a dictionary, and PopulateDTO adds the localized
 * title and auto-navigation setting.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using PrivaVia.Castle;
using PrivaVia.Database;
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.TaskManagement;
using CuttingEdge.Conditions;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement
{
    [Relation("TaskGuideProcessItem", BaseTypeRelationColumn = "TaskGuideItem_Id")]
    public class Process : TaskGuideItem
    {
        #region Properties
        public string ProcessTitle { get; protected set; }
        public AutoNavigateEnum? AutoNavigate { get; protected set; }
        [Mapping(Field.ObjectRelation)]
        public IEnumerable<Process> ProcessList => Processes;
        [Mapping(Field.ObjectRelation)]
        public IEnumerable<Task> TaskList => Tasks;
        #endregion Properties

        #region Privates

        [Mapping(Field.ObjectRelation)]
        protected List<Process> Processes { get; set; }
        [Mapping(Field.ObjectRelation)]
        protected List<Task> Tasks { get; set; }
        #endregion Privates
        #region Constructors
        public Process() : base() { }
        public Process(TaskGuideItemConstructorArgs args, string processTitle, AutoNavigateEnum? autoNavigate, IEnumerable<Process> processes, IEnumerable<Task> tasks)
            : base(args)
        {
            // Null child sequences are rejected; empty ones are allowed.
            Condition.Requires(processes, "processes").IsNotNull();
            Condition.Requires(tasks, "tasks").IsNotNull();

            // Falls back to the item's Title when no process title is given.
            ProcessTitle = processTitle ?? Title;
            AutoNavigate = autoNavigate;
            // Copies the sequences into new lists, so later changes to the caller's collections do
            // not affect this process.
            Processes = processes.ToList();
            Tasks = tasks.ToList();
        }
        #endregion Constructors

        #region Methods
        public void CalculateTreeValues(TaskGuide guide)
        {
            int count = 0;
            // Entry point for a root process: numbering starts at 0, at level 0, with no parent.
            CalculateTreeValues(guide, null, 0, ref count);
        }

        public override void CalculateTreeValues(TaskGuide guide, TaskGuideItem parent, int level, ref int count)
        {
            base.CalculateTreeValues(guide, parent, level, ref count);

            TreeLevel = level;
            // Example: a root holding one child process with no children gets TreeLeft 0. The
            // child gets TreeLeft 1 and TreeRight 2, and the root then gets TreeRight 3.
            TreeLeft = count++;
            // Child processes are numbered before tasks, so every sub-process gets lower numbers
            // than this process's tasks.
            foreach (Process d in Processes)
                d.CalculateTreeValues(guide, this, level + 1, ref count);

            foreach (Task i in Tasks)
                i.CalculateTreeValues(guide, this, level + 1, ref count);

            TreeRight = count++;
        }
        #endregion Methods

        #region DTO
        public override void PopulateDTO(TaskGuideItemDTO item, PopulateTaskGuideItemDTOArgs args)
        {
            base.PopulateDTO(item, args);
            var i = (ProcessDTO)item;
            i.ProcessTitle = LocalizeForPopulateDTO(ProcessTitle, args);
            i.AutoNavigate = AutoNavigate;
        }

        public void AddTaskGuideItems(Dictionary<string, TaskGuideItem> taskGuideItems)
        {
            // Dictionary.Add throws on a duplicate key, so item keys must be unique across the
            // tree. Null keys are skipped.
            if (ItemKey != null)
                taskGuideItems.Add(ItemKey, this);

            if (Processes != null)
            {
                foreach (Process dp in Processes)
                    dp.AddTaskGuideItems(taskGuideItems);
            }

            if (Tasks != null)
            {
                // Tasks are added directly without recursing, unlike processes.
                foreach (Task task in Tasks)
                    if (task.ItemKey != null)
                        taskGuideItems.Add(task.ItemKey, task);
            }
        }

        #endregion DTO
    }
}
