using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using PrivaVia.Product.F2.Common.TaskManagement.Fields;

namespace PrivaVia.Product.F2.Common.TaskManagement.Layout
{
    /// <summary>
    /// Layout element "ActionRef": a button for the action named Name.
    /// </summary>
    public class ActionReferenceDefinition : ControlDefinition
    {
        [XmlAttribute("Name")]
        public string Name { get; set; }

        public override string ElementName => "ActionRef";

        /// <summary>
        /// The action must be declared for the innermost record scope (a global action outside
        /// any list); that action then checks itself.
        /// </summary>
        public override void Check(CheckLayoutArgs args)
        {
            base.Check(args);
            var recordType = args.RecordScopes?.FirstOrDefault();
            var action = args.Actions?.FirstOrDefault(a => a.LayoutActionName == Name && a.LayoutActionRecordType == recordType);
            if (action == null)
                args.Errors.Add($"ActionRef refers to the unknown action '{Name}' ({args.ContextDescription}).");
            else
                action.LayoutCheck(args);
        }

        public override IEnumerable<ActionReference> GetActionReferences(InfoFieldsDefinition infoFields)
            => base.GetActionReferences(infoFields).Append(new ActionReference { ActionName = Name });
    }
}
