/*
 * Serializable step settings: an item key, several boolean flags and a list of action strings.
 */
using System.Collections.Generic;

namespace PrivaVia.F2.Scripting.Interface
{
    [System.Serializable]
    public class TaskGuideScriptStep
    {
        public string ItemKey { get; set; }
        public bool IgnoreErrors { get; set; }
        public bool ExecuteTask { get; set; }
        /// <summary>
        /// The constructor creates this list and only the class can replace it, so callers add
        /// entries to it.
        /// </summary>
        public List<string> ExecuteActions { get; private set; }
        public bool DeleteReplyLink { get; set; }
        public bool CompleteTask { get; set; }
        public bool UncompleteTask { get; set; }
        
        public TaskGuideScriptStep()
        {
            ExecuteActions = new List<string>();
        }
    }
}
