using System;

namespace PrivaVia.Cabinet.Server.Server.F2
{
    /// <summary>
    /// When a standard dossier list (inbox, in progress, access) last changed, and for the user's
    /// own access list when mail was last imported for the user.
    /// </summary>
    [Serializable]
    public class DossierListUpdatedTime
    {
        public DateTime? UpdatedTime { get; set; }

        public DateTime? LastSyncronizedWithMailServer { get; set; }
    }
}
