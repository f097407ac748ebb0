using System.Xml.Serialization;
using static PrivaVia.Product.F2.Common.DossierLocation;

namespace PrivaVia.Cabinet.Server.Server.DelayedTimerActions
{
    /// <summary>
    /// This class is used to store values serialized in a db, and
    /// therefor it is really important, changes to the class are fallback compatible as well.
    /// Changing the type of values is not allowed, nor is there a guarantee of the behaviour if removed from this class.
    /// </summary>
    public class DelayedActionInsertDossierLocationArgs : DelayedTimerActionArgs
    {
        /// <summary>
        /// The parameterless constructor is required for XML deserialization of stored rows.
        /// </summary>
        public DelayedActionInsertDossierLocationArgs() : base(){ }

        public DelayedActionInsertDossierLocationArgs(int userDocId) : base(userDocId) { }
        
        public Locations Location { get; set; }

        public long NodeId { get; set; }

    }
}
