/*
 * Base for boolean fields: a description and tooltip shown beside a true or false value.
 */
using System.Xml.Serialization;

namespace PrivaVia.Product.F2.Common.PartyProperties;

public abstract class PartyPropertyBoolFieldDTO : PartyPropertyFieldBase
{
    public string Description { get; set; }
    public string Tooltip { get; set; }
    public bool Value { get; set; }
}
