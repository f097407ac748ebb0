/*
 * Marker event class with no members, signalling that phrase definitions changed.
 */
namespace PrivaVia.Cabinet.Server.Server.Templates
{
    public class PhraseDefinitionsChangedEvent : PrivaVia.Utility.IDomainEvent
    {

    }
}
