/*
 * Identifies a note to fetch by id and pass key, with an optional, nullable version.
 */
namespace PrivaVia.Product.F2.Common.SimpleNotes
{
    public class GetNoteArgs
    {
        public string Id { get; set; }

        public string PassKey { get; set; }

        public int? Version { get; set; }
    }
}
