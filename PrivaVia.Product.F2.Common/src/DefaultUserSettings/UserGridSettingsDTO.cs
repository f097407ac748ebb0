using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.DefaultUserSettings;

/// <summary>
/// Which grid settings a user (or a default setting) holds: the standard layout, and the ids of
/// the lists, folders, meeting forums and meetings and the other grids that have their own.
/// </summary>
public class UserGridSettingsDTO
{
    public bool HasStandardGridSettings { get; set; }

    public HashSet<long> ListIds { get; set; } = new HashSet<long>();

    public HashSet<long> FolderIds { get; set; } = new HashSet<long>();

    public HashSet<long> MeetingForumIds { get; set; } = new HashSet<long>();

    public HashSet<long> MeetingIds { get; set; } = new HashSet<long>();

    public HashSet<string> OtherAssociatedObjectIds { get; set; } = new HashSet<string>();
}
