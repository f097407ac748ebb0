/*
 * Declares one integer application setting stored under the key
 * "Team.TeamListElementTooltipMemberCount", with a default value of 10.
 */
using PrivaVia.Utility;

using Newtonsoft.Json;

namespace PrivaVia.Cabinet.Server.Server.Teams
{
    public static class TeamAppSettings
    {
        // naming convention PascalCase
        public static readonly AppSetting<int> TeamListElementTooltipMemberCount =
            new("Team." + nameof(TeamListElementTooltipMemberCount), 10);
    }
}
