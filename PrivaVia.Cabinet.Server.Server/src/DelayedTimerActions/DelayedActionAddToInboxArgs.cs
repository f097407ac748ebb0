using System.Xml.Serialization;
using PushService.Messages;

namespace PrivaVia.Cabinet.Server.Server.DelayedTimerActions
{
    /// <summary>
    /// This class is used to store values serialized in a db, and
    /// therefor it is really important, changes to the class are fallback compatible as well.
    /// Changing the type of values is not allowed, nor is there a guarantee of the behaviour if removed from this class.
    /// </summary>
    public class DelayedActionAddToInboxArgs : DelayedTimerActionArgs
    {
        /// <summary>
        /// The parameterless constructor is required for XML deserialization of rows already
        /// stored.
        /// </summary>
        public DelayedActionAddToInboxArgs() : base(){ }

        public DelayedActionAddToInboxArgs(int userDocId) : base(userDocId) { }

        public long NodeId { get; set; }

        public PushServiceDossierBaseMessage PushMessage { get; set; }

        /// <summary>
        /// Serialized into stored rows and read back when the delayed action runs, so renaming or
        /// retyping this property breaks rows already stored.
        /// </summary>
        public bool SkipCreationOfDomainEvents { get; set; }

    }
}
