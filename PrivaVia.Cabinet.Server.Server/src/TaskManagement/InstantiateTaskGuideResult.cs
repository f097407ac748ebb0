namespace PrivaVia.Cabinet.Server.Server.TaskManagement
{
    using PrivaVia.Cabinet.Server.Server.Instance;
    using System.Collections.Generic;
    using PrivaVia.Product.F2.Common.TaskManagement;

    /// <summary>
    /// Provides the <see cref="TaskGuideInstance"/> of an instantiated <see cref="TaskGuide"/> along with any
    /// scripts that need to be executed when the guide is initialized for the first time.
    /// </summary>
    public class InstantiateTaskGuideResult : PendingTaskGuideScriptsResult
    {
        public TaskGuide TaskGuide { get; set; }

        public TaskGuideInstance TaskGuideInstance { get; set; }

        /// <summary>
        /// Return the initialization script defined by the <see cref="TaskGuide"/>.
        /// </summary>
        public override List<PendingTaskGuideScript> GetPendingTaskGuideScripts()
        {
            var pendingTaskGuideScripts = new List<PendingTaskGuideScript>();

            // A guide without an initialization script yields an empty list, so no script runs at
            // start.
            if (this.TaskGuide.InitializationTaskGuideScriptName is not null)
            {
                // The script is bound to the instance's case node and has no issuing
                // task.
                pendingTaskGuideScripts.Add(new PendingTaskGuideScript(
                    this.TaskGuideInstance.CaseNodeId,
                    this.TaskGuide.InitializationTaskGuideScriptName,
                    null,
                    false));
            }

            return pendingTaskGuideScripts;
        }

    }
}
