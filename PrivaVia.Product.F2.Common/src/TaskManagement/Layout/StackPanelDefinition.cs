/*
 * Describes a stack of child controls with an optional ReadOnly expression. Parsing adds ReadOnly
 * to the shared LayoutReadonly list before the children and removes it after, so each child sees
 * it but controls outside the stack do not. Checking flags ReadOnly inside a read-only context,
 * checks it as a bool, then checks each child. Display and field references are gathered from all
 * children.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using PrivaVia.Linq;
using PrivaVia.Product.F2.Common.TaskManagement.Fields;

namespace PrivaVia.Product.F2.Common.TaskManagement.Layout
{
    public class StackPanelDefinition: ControlDefinition
    {
        public List<ControlDefinition>? Content { get; set; }
        
        [XmlAttribute("ReadOnly")]
        public string? ReadOnly { get; set; }
        
        public override string ElementName => "StackPanel";

        public override void GetReferencedFields(HashSet<FieldReference> fields)
        {
            // Content is nullable, so each member goes through it via DefaultEmpty instead of
            // iterating the list directly.
            foreach (var p in Content.DefaultEmpty())
                p.GetReferencedFields(fields);
        }

        public override void ParseLayouts(ParseLayoutArgs args)
        {
            base.ParseLayouts(args);
            bool hasReadonly = ReadOnly != null;
            if (hasReadonly) args.LayoutReadonly.Add(ReadOnly!);
            foreach (var p in Content.DefaultEmpty())
                p.ParseLayouts(args);
            // Removes the entry added above; with no ReadOnly nothing was added, so nothing is
            // removed.
            if (hasReadonly) args.LayoutReadonly.RemoveAt(args.LayoutReadonly.Count - 1);
        }

        public override void Check(CheckLayoutArgs args)
        {
            base.Check(args);
            if (args.IsReadOnlyContext && ReadOnly != null)
                args.Errors.Add(
                    "StackPanel element may not use 'ReadOnly' attribute in a context that is read only (" +
                    args.ContextDescription + ")");
            args.CheckVar(new CheckVarArgs(ReadOnly, false, "bool", "StackPanel readonly expression", args.RecordScopes, args.Errors));
            foreach (var p in Content.DefaultEmpty())
                p.Check(args);
        }
        
        public override IEnumerable<Tuple<IEnumerable<RecordTypeDefinition>, string>> GetDisplayVarReferences(GetDisplayVarReferencesArgs args)
        {
            return base.GetDisplayVarReferences(args).Concat(Content.DefaultEmpty().SelectMany(c => c.GetDisplayVarReferences(args)));
        }

    }
}
