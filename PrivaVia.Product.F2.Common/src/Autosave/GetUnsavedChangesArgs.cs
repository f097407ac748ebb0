/*
 * A serializable request naming the working document whose unsaved changes are asked for.
 */
using System;

namespace PrivaVia.Product.F2.Common.Autosave
{
    [Serializable]
    public class GetUnsavedChangesArgs
    {
        public int WorkingDocumentId { get; set; }
    }
}
