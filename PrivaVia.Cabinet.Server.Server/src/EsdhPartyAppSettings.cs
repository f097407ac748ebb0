/*
 * Declares two boolean application settings, each keyed by its field name: one about sharing an
 * email address across parties, one about sending on behalf of members of the same unit.
 */
using PrivaVia.Utility;

namespace PrivaVia.Cabinet.Server.Server {
  public static class EsdhPartyAppSettings {
    public static readonly AppSetting<bool> AllowSameEmailForMultipleParties = new("AllowSameEmailForMultipleParties", false, false);
    public static readonly AppSetting<bool> AllowSendOnBehalfOfMembersInSameUnit = new("AllowSendOnBehalfOfMembersInSameUnit", false, false);
  }
}
