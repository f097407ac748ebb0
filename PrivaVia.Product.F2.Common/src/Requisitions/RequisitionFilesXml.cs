/*
 * Holds attached document strings in a list that starts empty, so it is not null after
 * construction.
 */
using System.Collections.Generic;


namespace PrivaVia.Product.F2.Common.Requisitions
{
    public class RequisitionFilesXml
    {
        public List<string> AttachedDocuments { get; set; }

        public RequisitionFilesXml()
        {
            AttachedDocuments = new List<string>();
        }
    }
}
