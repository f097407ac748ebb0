/*
 * Wraps the chosen list settings; the list starts empty, not null.
 */
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.GridSettings;

public class ListSettingsDTO
{
    public List<SelectedListSettingsItemDTO> SelectedListSettings { get; set; } = new List<SelectedListSettingsItemDTO>();
}
