/*
 * Describes an action offered on a task: title, description and button text, flags for web push
 * and pending asynchronous work, the StateValidationDTO list attached to it, and the name of a
 * referenced action.
 */
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.TaskManagement
{
    public class TaskActionDTO
    {
        public long Id { get; set; }
        public string Title { get; set; }

        /// <summary>
        /// Obsolete. Replaced by "Validations".
        /// </summary>
        public string Visible { get; set; }

        public string Description { get; set; }
        public string ButtonText { get; set; }
        public bool IsWebPushAction { get; set; }

        public bool PendingAsync { get; set; }
        
        public List<StateValidationDTO> Validations { get; set; }
        public string ReferencedActionName { get; set; }
        
    }
}
