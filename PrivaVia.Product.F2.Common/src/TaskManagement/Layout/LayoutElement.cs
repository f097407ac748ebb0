using System;
using System.Collections.Generic;
using System.Linq;
using PrivaVia.Product.F2.Common.TaskManagement.Fields;

namespace PrivaVia.Product.F2.Common.TaskManagement.Layout
{
    /// <summary>
    /// Any element of a task guide layout. Every pass does nothing here; containers forward each
    /// pass to their children.
    /// </summary>
    public abstract class LayoutElement
    {
        public virtual string ElementName => GetType().Name;

        public virtual void ParseLayouts(ParseLayoutArgs args) { }

        public virtual void Check(CheckLayoutArgs args) { }

        public virtual IEnumerable<Tuple<IEnumerable<RecordTypeDefinition>, string>> GetDisplayVarReferences(GetDisplayVarReferencesArgs args)
            => Enumerable.Empty<Tuple<IEnumerable<RecordTypeDefinition>, string>>();

        public virtual IEnumerable<ActionReference> GetActionReferences(InfoFieldsDefinition infoFields) => Enumerable.Empty<ActionReference>();

        public virtual void GetReferencedFields(HashSet<FieldReference> fields) { }
    }
}
