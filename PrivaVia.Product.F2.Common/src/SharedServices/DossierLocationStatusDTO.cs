using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.SharedServices
{
    /// <summary>
    /// Where a dossier stands for the current user: each of the user's locations that holds it,
    /// with the number of unread dossiers there, counted up to the DossierLocationStatus.UnreadLimit
    /// setting.
    /// </summary>
    public class DossierLocationStatusDTO
    {
        public long DossierNodeId { get; set; }

        public List<LocationStatus> Locations { get; set; }

        public class LocationStatus
        {
            public DossierLocation.Locations Location { get; set; }

            public int NumberOfUnread { get; set; }

            public bool NumberOfUnreadLimitExceded { get; set; }
        }
    }
}
