/*
 * Carries a note's text and its nullable version number back to the caller.
 */
namespace PrivaVia.Product.F2.Common.SimpleNotes
{
    public class GetNoteDTO
    {
        public string Text { get; set; }

        public int? Version { get; set; }
    }
}
