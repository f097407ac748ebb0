/*
 * Describes a field that is only displayed, serialised as the DisplayField element. ParseLayouts
 * switches the shared args into a read-only context for the base parse and then restores the
 * earlier flag, so later fields keep their own context. A variable field also adds its own name as
 * a display variable.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using PrivaVia.Product.F2.Common.TaskManagement;
using PrivaVia.Product.F2.Common.TaskManagement.Fields;

namespace PrivaVia.Product.F2.Common.TaskManagement.Layout.Fields
{
    public class DisplayFieldDefinition : BaseDataFieldDefinition
    {
        [XmlIgnore]
        public override string ElementName
        {
            get { return "DisplayField"; }
        }
        public override IEnumerable<Tuple<IEnumerable<RecordTypeDefinition>, string>>
            GetDisplayVarReferences(GetDisplayVarReferencesArgs args)
        {
            var r = base.GetDisplayVarReferences(args);
            if (IsVariable)
                r = r.Append(args.CreateDisplayPair(Name));
            return r;
        }

        public override void ParseLayouts(ParseLayoutArgs args)
        {
            var ro = args.IsReadOnlyContext;
            args.IsReadOnlyContext = true;
            base.ParseLayouts(args);
            args.IsReadOnlyContext = ro;
        }

        public override string GetTitle() => Title ?? Extension.GetTitle() ?? "";
    }
}
