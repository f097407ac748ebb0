/*
 * Describes a web push task read from task guide XML: where to push (Url), how to authenticate
 * (Secret or JwtAuthorization) and the actions a user can trigger. Each Action turns into a
 * runtime WebPushAction through CreateAction. Check validates the whole task, adding every problem
 * to args.Errors instead of stopping at the first, and along the way it marks each action's case
 * action as run from a web push action.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideValidating;
using PrivaVia.Cabinet.Server.Server.TaskManagement.Helpers;
using PrivaVia.Product.F2.Common.TaskManagement.Layout;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Definitions
{
    public class WebPushTaskDefinition : TaskDefinition
    {
        [XmlElement]
        public JwtAuthorizationDefinition JwtAuthorization { get; set; }

        public string Url { get; set; } // Supports expressions

        public string Secret { get; set; } // Supports expressions

        /// <summary>
        /// Serialized as an Actions element wrapping one Action element per entry; null when the
        /// Actions element is absent.
        /// </summary>
        [XmlArray("Actions")]
        [XmlArrayItem("Action")]
        public List<Action> Actions { get; set; }
        public class Action : IHaveItemActions
        {
            [XmlAttribute]
            public string Key { get; set; }

            [XmlAttribute]
            public string Title { get; set; } // Supports expressions

            [XmlAttribute]
            public string Extra { get; set; }

            /// <summary>
            /// Sync is the default when the Mode attribute is missing.
            /// </summary>
            [XmlAttribute]
            public WebPushMode Mode { get; set; } = WebPushMode.Sync;

            [XmlElement("ExecuteButton")]
            public SingleStateButtonDefinition ExecuteButton { get; set; }

            /// <summary>
            /// Description supports expressions.
            /// </summary>
            public string Description { get; set; }

            /// <summary>
            /// In XML these are Input elements inside Inputs, though the property is named Fields.
            /// </summary>
            [XmlArray("Inputs")]
            [XmlArrayItem("Input")]
            public ExternalRequestInputDefinition[] Fields { get; set; }

            [XmlArray("RelatedItemActions")]
            [XmlArrayItem("RelatedItemAction")]
            public List<RelatedItemActionDefinition> RelatedItemActions { get; set; }

            [XmlElement("CaseAction")]
            public CaseActionDefinition CaseAction { get; set; }

            [XmlIgnore]
            public List<CaseActionDefinition> CaseActions
            {
                // Always null; an action carries at most one case action, in CaseAction, and
                // XmlIgnore keeps this out of serialization.
                get { return null; }
            }

            public BaseAction CreateAction(TaskGuideDefinition guide)
            {
                // Only key, title, description, extra, mode, input fields and the execute button's
                // text are passed on; every other constructor slot gets null.
                return new WebPushAction(Key, Title, null, Description, Extra, null, null, Mode, Fields, null, null, null, null, null, null, ExecuteButton?.Text);
            }

            public enum WebPushMode
            {
                Sync,
                Async,
                AsyncPolling,
                /// <summary>
                /// A web push action that works on a dossier rather than on the task; its log
                /// entries are web push action entries.
                /// </summary>
                DossierMode
            }
        }
        public override void Check(CheckArgs args)
        {
            base.Check(args);

            // A key is added only after its action is checked, so a repeat is reported from its
            // second use on: keys a, b, a give one error, for the third action.
            var keys = new HashSet<string>();
            if (Actions != null)
            {
                foreach (var action in Actions)
                {
                    if (string.IsNullOrEmpty(action.Key)) args.Errors.Add(new CheckError("Missing or empty action key value in WebPush task '{0}'.", Title));
                    if (string.IsNullOrEmpty(action.Title)) args.Errors.Add(new CheckError("Missing or empty action title in WebPush task '{0}'.", Title));
                    if (keys.Contains(action.Key)) args.Errors.Add(new CheckError("The action key '{0}' is used more than once in WebPush task '{1}'.", action.Key, Title));

                    var titleReference = $"Action (Title='{action.Title}') in WebPush task '{Title}'";
                    action.CaseAction?.Check(args: args, taskTitle: Title, hereItIs: titleReference);

                    RelatedItemActionsHelper.CheckExecuteOnActions(action, args, titleReference, false, false);

                    // Set after the checks above, so they see the ExecuteOn value read from XML.
                    if (action.CaseAction != null)
                        action.CaseAction.ExecuteOn = ExecuteOnActions.WebPushAction;

                    args.CheckLocalization(action.Title, " in Title in Action with Key '" + action.Key + "'");
                    args.CheckLocalization(action.Description, " in Description in Action with Key '" + action.Key + "'");

                    // An action without Inputs contributes no field checks.
                    foreach (var field in action?.Fields ?? new ExternalRequestInputDefinition[0])
                    {
                        args.VarUtil.CheckInput(field, args, null, titleReference);
                    }

                    keys.Add(action.Key);
                }
            }

            // Error only when both are present; having neither is not reported here.
            if (Secret != null && JwtAuthorization != null)
            {
                args.Errors.Add(new CheckError("Both the Secret element and the JwtAuthorization element is in use. Only one can be used at a time. Please use the JwtAuthorization element. In WebPush task '{0}'", Title));
            }
        }
    }
}
