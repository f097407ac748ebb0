/*
 * Builds a web push task item from its parsed definition. It copies the target URL and the
 * credentials, then creates the task's actions from the definition and registers each action with
 * this task.
 */
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Definitions;
using PrivaVia.Cabinet.Server.Server.TaskManagement.Utility;
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common.TaskManagement;
using System.Linq;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement
{
    [Relation("TaskGuideWebPushTaskItem", BaseTypeRelationColumn = "TaskGuideTaskItem_Id")]
    public class WebPushTask : ActionTaskBase
    {
        public string Url { get; set; }
        public string Secret { get; set; }
        public string Receiver { get; set; }

        public WebPushTask() { }

        public WebPushTask(TaskConstructorArgs args) : base(args)
        {
            var webPushDef = (WebPushTaskDefinition)args.TaskDefinition;
            Url = webPushDef.Url;
            // With JWT authorization, both the secret and the receiver come from it; otherwise
            // only the definition's own secret is used and Receiver stays null.
            if (webPushDef.JwtAuthorization != null)
            {
                Secret = webPushDef.JwtAuthorization.Secret;
                Receiver = webPushDef.JwtAuthorization.Receiver;
            }
            else
                Secret = webPushDef.Secret;

            Actions = webPushDef.Actions.Select(a => a.CreateAction(args.TaskGuideDefinition)).ToList(); // creates the individual Actions
            // Registration runs only after Actions holds every created action.
            Actions.ForEach(a => a.RegisterExternals(this));
        }

        public override TaskDTO CreateDTO()
        {
            return new WebPushTaskDTO()
            {
                TaskTypeName = "WebPush"
            };
        }
    }
}
