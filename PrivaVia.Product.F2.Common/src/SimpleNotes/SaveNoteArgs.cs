/*
 * Bundles what is needed to save a note's text under an id and pass key, with an optional version
 * and free-form string parameters.
 */
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.SimpleNotes
{
    public class SaveNoteArgs
    {
        public string Id { get; set; }

        public string PassKey { get; set; }

        public string Text { get; set; }

        public int? Version { get; set; }

        public List<string> CustomParameters { get; set; }
    }
}
