/*
 * Groups fields under a header and tooltip; loading loads each field in list order, and a null
 * Fields list throws.
 */
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.PartyProperties.LayoutDTOs;

public class PartyPropertiesSectionDTO
{
    public string Header { get; set; }
    public string Tooltip { get; set; }
    public List<PartyPropertyFieldBase> Fields { get; set; }
    public void LoadValues(EsdhParty party) => Fields.ForEach(field => field.LoadValues(party));
}
