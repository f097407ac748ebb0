using PrivaVia.Utility;
using System.Collections.Generic;

namespace PrivaVia.Cabinet.Server.Server.SimpleNotes
{
    /// <summary>
    /// Event being published before a Simple Note is saved.
    /// </summary>
    public class BeforeSimpleNoteSavedDomainEvent : IDomainEvent
    {
        #region Properties
        /// <summary>
        /// The Id of the SimpleNote being saved.
        /// </summary>
        public string SimpleNoteId { get; private set; }
        /// <summary>
        /// A reference to the parameters being used by the SimpleNote's handler.
        /// </summary>
        public List<string> CustomParameters { get; private set; }
        #endregion Properties
        #region Constructors
        /// <summary>
        /// Initializes an instance of <see cref="BeforeSimpleNoteSavedDomainEvent"/>.
        /// </summary>
        /// <param name="simpleNoteId">The Id of the SimpleNote being saved</param>
        /// <param name="customParameters">A reference to the parameters being used by the SimpleNote's handler</param>
        public BeforeSimpleNoteSavedDomainEvent(string simpleNoteId, List<string> customParameters)
        {
            // Listeners receive the caller's list itself, not a copy, so changes they make to it
            // are seen by the note's handler.
            SimpleNoteId = simpleNoteId;
            // Any list passed in is kept as given, including null.
            CustomParameters = customParameters;
        }
        #endregion Constructors
    }
}
