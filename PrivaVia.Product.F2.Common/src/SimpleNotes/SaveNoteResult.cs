/*
 * Reports a note's version after a save as a non-nullable integer, unlike the nullable versions in
 * the requests.
 */
namespace PrivaVia.Product.F2.Common.SimpleNotes
{
    public class SaveNoteResult
    {
        public int Version { get; set; }
    }
}
