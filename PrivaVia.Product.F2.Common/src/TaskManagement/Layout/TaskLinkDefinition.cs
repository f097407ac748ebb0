/*
 * Describes a task link control with an optional item key expression and a list of actions, where
 * each GoToTask or OpenMatter element maps to its own action class. Checking tests the item key as
 * a string expression, checks every action and reports action types that appear more than once.
 * Display references add the item key and each action's text expressions to the base references.
 * The control reports no field references.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using PrivaVia.Product.F2.Common.TaskManagement.Fields;

namespace PrivaVia.Product.F2.Common.TaskManagement.Layout;

public class TaskLinkDefinition : ControlDefinition
{
    [XmlAttribute("ItemKey")]
    public string? ItemKey { get; set; }
    [XmlArray("Actions")]
    [XmlArrayItem("GoToTask", typeof(TaskLinkGoToTaskActionDefinition))]
    [XmlArrayItem("OpenMatter", typeof(TaskLinkOpenMatterActionDefinition))]
    public List<TaskLinkBaseActionDefinition>? Actions { get; set; }


    [XmlIgnore]
    public override string ElementName => "TaskLink"; 
    public override void Check(CheckLayoutArgs args)
    {
        base.Check(args);
        if (ItemKey is not null)
        {
            args.CheckVar(new CheckVarArgs(
                ItemKey,
                false,
                "string",
                ElementName + ".ItemKey in " + args.ContextDescription,
                args.RecordScopes,
                args.Errors));
        }
        if (Actions is not null)
        {
            // check each action.
            Actions.ForEach(a => a.Check(args));
            // also check for duplicate actions.
            var errorData = Actions.GroupBy(a => a.ElementName)
                .Where(g => g.Count() > 1).Select(g => g.Key);

            foreach (var errorDataElement in errorData)
            {
                args.Errors.Add($"The element '{errorDataElement}' appears more than once in {ElementName}.Actions in {args.ContextDescription}");

            }
            

        }
    }

    public override IEnumerable<Tuple<IEnumerable<RecordTypeDefinition>, string>> GetDisplayVarReferences(GetDisplayVarReferencesArgs args)
    {
        var result = base.GetDisplayVarReferences(args);
      
        // Only a non-empty item key becomes a display reference.
        if (!string.IsNullOrEmpty(ItemKey))
            result = result.Append(args.CreateDisplayPair(ItemKey));

        // recursive over the actions.
        if (Actions is not null)
        {
            foreach (var action in Actions)
            {
                // Concat keeps the result lazy, so each action's references are produced only when
                // the result is enumerated.
                result = result.Concat(action.GetDisplayVarReferences(args));
            }
        }
      
        return result;
    }
    
    public override void GetReferencedFields(HashSet<FieldReference> fields)
    {
        
    }
}
