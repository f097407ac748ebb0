/*
 * Links an item id to a note Guid, together with a pass key.
 */
using System;

namespace PrivaVia.Product.F2.Common.TaskManagement
{
    public class SaveNoteReferenceArgs
    {
        public long ItemId { get; set; }
        public Guid NoteId { get; set; }
        public string PassKey { get; set; }
    }
}
