/*
 * Carries an extension record with its id, owning node type and node id, name, last update time
 * and lists.
 */
using System;
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.Extensions;

public class ExtensionRecordDTO
{
    public ExtensionRecord Record { get; set; }

    public long Id { get; set; }

    public NodeTypes NodeType { get; set; }

    public long NodeId { get; set; }

    public string Name { get; set; }

    public DateTime LastUpdated { get; set; }

    public List<ExtensionListDTO> Lists { get; set; }
}
