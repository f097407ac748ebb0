/*
 * Carries a secretariat change as a push event. It adds the secretariat id and actor doc id to the
 * base log properties and reports its event type as SecretariatChange.
 */
using PushService.Common;
using System;
using System.Collections.Generic;

namespace PushService.Messages
{
    public class PushServiceApprovalSecretariatChangeEvent : PushServiceBaseEvent
    {
        public long SecretariatId { get; set; }
        public int SecretariatActorDocId { get; set; }

        public override Dictionary<string, object> LogProperties
        {
            get
            {
                var properties = base.LogProperties;
                properties["SecretariatId"] = SecretariatId;
                properties["SecretariatActorDocId"] = SecretariatActorDocId;

                return properties;
            }
        }

        public override PushServiceEventType Type => PushServiceEventType.SecretariatChange;
    }
}
