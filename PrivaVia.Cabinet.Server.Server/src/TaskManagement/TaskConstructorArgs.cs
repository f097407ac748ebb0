/*
 * Constructor arguments for a task: hands the task definition to the generic item arguments and
 * exposes it again as a TaskDefinition.
 */
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Definitions;
using System.Collections.Generic;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement
{
    public class TaskConstructorArgs : TaskGuideItemConstructorArgs
    {
        /// <summary>
        /// The cast relies on the stored definition being the TaskDefinition given to the
        /// constructor.
        /// </summary>
        public TaskDefinition TaskDefinition { get { return (TaskDefinition)TaskGuideItemDefinition; } }

        public TaskConstructorArgs(ITaskGuideEnvironment env, TaskDefinition taskDefinition, IEnumerable<Link> links) : base(env, taskDefinition, links) { }
    }
}
