/*
 * Lists the records on one node, with each item giving only a record id and a name.
 */
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.Extensions;

public class ExtensionRecordSetDTO
{
    public NodeTypes NodeType { get; set; }

    public long NodeId { get; set; }

    public List<ExtensionRecordSetItem> Records { get; set; }

    public class ExtensionRecordSetItem
    {
        public long Id { get; set; }

        public string Name { get; set; }
    }
}
