/*
 * Describes a push of a default setting to its targets: a trust code, units, distribution lists,
 * teams and single users, along with a message and the settings type.
 */
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.DefaultUserSettings;

public class PushDefaultUserSettingsArgs
{
    public long? F2UserSettingsId { get; set; }

    public int DefaultUserSettingId { get; set; }

    public int? TrustCodeId { get; set; }

    public List<int> UnitDocIds { get; set; }

    public List<int> DistributionListDocIds { get; set; }

    public List<int> TeamDocIds { get; set; }

    public List<PushDefaultUserSettingsToUser> Users { get; set; }
        
    public string MsgToUsers { get; set; }

    public SettingsTypes SettingsType { get; set; }

    public PushDefaultUserSettingsArgs()
    {
        // All target lists start empty so callers add only what they need and readers can loop
        // without null checks; TrustCodeId and MsgToUsers stay null.
        UnitDocIds = new List<int>();
        DistributionListDocIds = new List<int>();
        TeamDocIds = new List<int>();
        Users = new List<PushDefaultUserSettingsToUser>();
    }
}
