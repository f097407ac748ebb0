/*
 * Writes C# initializer text that describes one model variable into a StringBuilder, one
 * AppendLine per line. Every entry ends in a comma, so callers can place several entries inside
 * one collection initializer. A plain variable gives a single ModelVariableInfo line, and a list
 * variable gives a ModelListVariableInfo block.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using PrivaVia.F2.UIRules.Utility;
using PrivaVia.F2.UIRules.Utility.Types;
using PrivaVia.Linq;
using F2ExtensionGenerator.Base.Identation;

namespace F2ExtensionGenerator.Base.Specification
{
    public static class SubmissionExtensionUtility
    {
        /// <summary>
        /// One indenter is shared by every call, so lines written at the same indent level get the
        /// same prefix.
        /// </summary>
        private static readonly IIndenter _indenter = Indentation.SpaceIndenter(2);

        public static void BuildVariable(StringBuilder sb, Variable variable, int indent)
        {
            if(variable.Type is ListType)
            {
                // This assumes the list's item type is a RecordType. Its property names become
                // quoted, comma-separated literals: properties A and B give "A", "B".
                var propertyNames =  string.Join(", ", (((ListType)variable.Type).ItemType as RecordType).Properties.Select(p => $"\"{p.Name}\""));
                sb.AppendLine(_indenter.Indent(indent) + $"new ModelListVariableInfo(\"{variable.Name}\")");
                sb.AppendLine(_indenter.Indent(indent) + "{");
                sb.AppendLine(_indenter.Indent(indent) + "  PropertyNames = new List<string> { " + propertyNames + " },");
                sb.AppendLine(_indenter.Indent(indent) + "  Variables = new List<ModelVariableInfo>");
                sb.AppendLine(_indenter.Indent(indent) + "  {");
                (((ListType)variable.Type).ItemType as RecordType).Variables.DoForEach(p => 
                {
                    // A nested list variable gets only its name here, and its own item properties
                    // are not expanded.
                    if (p.Type is ListType)
                        sb.AppendLine(_indenter.Indent(indent) + $"    new ModelListVariableInfo(\"{p.Name}\"),");
                    else
                        sb.AppendLine(_indenter.Indent(indent) + $"    new ModelVariableInfo(\"{p.Name}\"),");
                });
                sb.AppendLine(_indenter.Indent(indent) + "  }");
                sb.AppendLine(_indenter.Indent(indent) + "},");
            }
            else
                sb.AppendLine(_indenter.Indent(indent) + $"new ModelVariableInfo(\"{variable.Name}\"),");
        }
    }
}
