/*
 * Base for task link actions: each carries optional short text, help text and a visibility
 * expression, and the subclass supplies the element name used in messages. Checking validates both
 * texts and checks the visibility expression as a bool. Display references cover only the two text
 * expressions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using PrivaVia.Product.F2.Common.TaskManagement.Fields;

namespace PrivaVia.Product.F2.Common.TaskManagement.Layout;

public abstract class TaskLinkBaseActionDefinition
{
    [XmlIgnore] public abstract string ElementName { get; }
    [XmlElement("ShortText")]
    public TaskLinkTextDefinition? ShortText { get; set; }
    [XmlElement("HelpText")]
    public TaskLinkTextDefinition? HelpText { get; set; }
    [XmlElement("Visible")]
    public string? Visible { get; set; }
    /// <summary>
    /// Messages name the spot as TaskLink, element name and part, for example
    /// TaskLink.GoToTask.ShortText.
    /// </summary>
    public void Check(CheckLayoutArgs args)
    {
        ShortText?.Check(args, "TaskLink." + ElementName + ".ShortText");
        HelpText?.Check(args, "TaskLink." + ElementName + ".HelpText");
        // check the visible.
        if (Visible is not null)
        {
            args.CheckVar(new CheckVarArgs(Visible, true, "bool",
                $"TaskLink.{ElementName}.Visible ({args.ContextDescription})",
                args.RecordScopes, args.Errors));
        }
    }
    
    public IEnumerable<Tuple<IEnumerable<RecordTypeDefinition>, string>> GetDisplayVarReferences(GetDisplayVarReferencesArgs args)
    {
        var result = Enumerable.Empty<Tuple<IEnumerable<RecordTypeDefinition>, string>>();
            
        // Only a non-empty expression is added; a text given solely through its Text element
        // contributes nothing here.
        if (!string.IsNullOrEmpty(ShortText?.GetExpression()))
            result = result.Append(args.CreateDisplayPair(ShortText.GetExpression()));
        if (!string.IsNullOrEmpty(HelpText?.GetExpression()))
            result = result.Append(args.CreateDisplayPair(HelpText.GetExpression()));

        return result;
    }
}
