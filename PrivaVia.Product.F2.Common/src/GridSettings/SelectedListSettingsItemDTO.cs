using PrivaVia.Product.F2.Common.ListSettings;

namespace PrivaVia.Product.F2.Common.GridSettings;

/// <summary>
/// One list setting chosen for a default setting: a list, folder or meeting by its id, or an
/// "other" setting by its associated object id.
/// </summary>
public class SelectedListSettingsItemDTO
{
    public long Id { get; set; }
    public string AssociatedObjectId { get; set; }
    public ListSettingsType Type { get; set; }

    public SelectedListSettingsItemDTO()
    {
    }

    public SelectedListSettingsItemDTO(long id, ListSettingsType type)
    {
        Id = id;
        Type = type;
    }

    public SelectedListSettingsItemDTO(string associatedObjectId, ListSettingsType type)
    {
        AssociatedObjectId = associatedObjectId;
        Type = type;
    }
}
