/*
 * Abstract base for push events. Each event names its own type, gets a UTC trigger time when it is
 * built, and adds that type's name to the log dictionary.
 */
using PushService.Common;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace PushService.Messages
{
    public abstract class PushServiceBaseEvent : PushServiceBaseItem
    {
        public abstract PushServiceEventType Type { get; }

        //Parameterfri konstruktør er nødvendig for at kunne løse binding
        public PushServiceBaseEvent()
        {
            // Set on every construction; any value bound after construction replaces it.
            TriggerTime = DateTime.UtcNow;
        }

        public override Dictionary<string, object> LogProperties
        {
            get
            {
                var properties = base.LogProperties;
                properties["EventType"] = Type.ToString();

                return properties;
            }
        }
    }
}
