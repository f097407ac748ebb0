/*
 * Carries what the TaskGuideItem constructor needs: the guide environment, the item's parsed
 * definition and its already built links. TaskGuideDefinition and InfoFields read through
 * Environment on each access, so they need Environment to be non-null. The constructor stores its
 * arguments without checks and leaves validation to TaskGuideItem.
 */
using System.Collections.Generic;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Definitions;
using PrivaVia.Product.F2.Common.TaskManagement.Fields;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement
{
    public class TaskGuideItemConstructorArgs
    {
        public ITaskGuideEnvironment Environment { get; set; }

        public TaskGuideDefinition TaskGuideDefinition => Environment.Guide;

        public InfoFieldsDefinition InfoFields => Environment.AllInfoFields;

        public TaskGuideItemDefinition TaskGuideItemDefinition { get; private set; }

        public IEnumerable<Link> Links { get; private set; }

        public TaskGuideItemConstructorArgs(
            ITaskGuideEnvironment env,
            TaskGuideItemDefinition taskGuideItemDefinition,
            IEnumerable<Link> links)
        {
            Environment = env;
            TaskGuideItemDefinition = taskGuideItemDefinition;
            Links = links;
        }
    }
}
