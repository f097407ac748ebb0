/*
 * Carries one extension list with its id, name and rows.
 */
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.Extensions;

public class ExtensionListDTO
{
    public long ExtensionId { get; set; }
    public string Name { get; set; }
    public List<ExtensionRow> Rows { get; set; }
}
