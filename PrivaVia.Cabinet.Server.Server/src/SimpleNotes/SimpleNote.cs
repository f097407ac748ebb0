using System;
using PrivaVia.ErrorHandling;
using PrivaVia.Utility;
using PrivaVia.Database;
using CuttingEdge.Conditions;
using PrivaVia.Database.Generic;

namespace PrivaVia.Cabinet.Server.Server.SimpleNotes
{
    /// <summary>
    /// A simple note is an entity that keeps a mapping from a specific Id to a text and a passkey.
    /// The SimpleNote may be seen as a free, simple and maintenance free DB structure that may be used by clients to store small amounts of data persistently.
    /// </summary>
    [Relation("SimpleNote")]
    public class SimpleNote : IHaveVersionNumber
    {
        /// <summary>
        /// Localizer for the passkey error message, set up once in the static constructor.
        /// </summary>
        private static LocalizeFormatDelegate _;

        #region Properties

        /// <summary>
        /// Id of the simple note identifying it.
        /// </summary>
        [Mapping(Field.PrimaryKey, PrimaryKeyAutoIncrement = false)]
        public string Id { get; protected set; }

        /// <summary>
        /// The passkey required to access and modify the note.
        /// </summary>
        public string PassKey { get; protected set; }

        /// <summary>
        /// The text stored in the note.
        /// </summary>
        public string Text { get; protected set; }

        /// <summary>
        /// Used for optimistic locking, starting at 0.
        /// </summary>
        public int Version { get; set; }

        #endregion

        #region Constructors

        static SimpleNote()
        {
            _ = new LocalizeFormatDelegate(FileLocalizer.Default.Localize);
        }

        /// <summary>
        /// Creates an empty SimpleNote.
        /// </summary>
        public SimpleNote() { }

        /// <summary>
        /// Creates a SimpleNote
        /// </summary>
        /// <param name="id">The id of the note</param>
        /// <param name="passKey">The passkey required to read and alter the note</param>
        /// <param name="text">The text of the note (may be null)</param>
        public SimpleNote(string id, string passKey, string text)
        {
            // Id and passkey must be non-empty, since the id is the key and an empty passkey could
            // not be checked meaningfully.
            Condition.Requires(id, "id").IsNotNullOrEmpty();
            Condition.Requires(passKey, "passKey").IsNotNullOrEmpty();

            // A null text is stored as an empty string, so Text is never null after this
            // constructor.
            text = text ?? "";

            Id = id;
            PassKey = passKey;
            Text = text;
        }

        #endregion

        #region Methods

        /// <summary>
        /// Updates the Text of the SimpleNote
        /// </summary>
        /// <param name="text">The new text to use (may be null)</param>
        /// <param name="passKey">The passkey of the note required to complete the update</param>
        public void UpdateText(string text, string passKey)
        {
            // The key is checked before the text changes, so a wrong key leaves the note
            // untouched.
            VerifyPassKey(passKey);

            text = text ?? "";

            Text = text;
        }

        /// <summary>
        /// Verifies that a given key matches that of the note.
        /// </summary>
        /// <param name="passKey">The key to verify</param>
        /// <exception cref="AccessDeniedException">If <paramref name="passKey"/> does not match the note's key.</exception>
        public void VerifyPassKey(string passKey)
        {
            // Plain ordinal string comparison, so case and whitespace must match exactly.
            if (PassKey != passKey)
                throw new AccessDeniedException(_("Wrong passkey supplied for note."), false, true);
        }

        #endregion
    }
}
