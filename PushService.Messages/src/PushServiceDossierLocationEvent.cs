/*
 * Event for a change in a user's dossier location. It wraps a UserDossierLocation together with a
 * flag that marks a unit location, and logs details read from that location.
 */
using System;
using System.Collections.Generic;
using PrivaVia.Product.F2.Common;
using PushService.Common;

namespace PushService.Messages
{
    public class PushServiceDossierLocationEvent : PushServiceBaseEvent
    {
        public PushServiceDossierLocationEvent()
        {
        }
        public UserDossierLocation UserDossierLocation { get; set; }

        public bool IsUnitLocation { get; set; }

        public override PushServiceEventType Type => PushServiceEventType.UserDossierLocation;

        public override Dictionary<string, object> LogProperties
        {
            get
            {
                var properties = base.LogProperties;
                // The location's Flag is logged as FlagId and its NodeId as DossierId, so these
                // keys hold values read from the wrapped location.
                properties["DocId"] = UserDossierLocation.DocId;
                properties["IsUnitLocation"] = IsUnitLocation;
                properties["FlagId"] = UserDossierLocation.Flag;
                properties["DossierId"] = UserDossierLocation.NodeId;

                return properties;
            }
        }
    }
}
