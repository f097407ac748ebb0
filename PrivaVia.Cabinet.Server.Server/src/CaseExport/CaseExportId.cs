/*
 * Plain mutable holder pairing an Id with a list of case strings; the constructor sets neither
 * property.
 */
using System.Collections.Generic;

namespace PrivaVia.Cabinet.Server.Server.CaseExport
{
    public class CaseExportId
    {
        public string Id { get; set; }
        public List<string> Cases { get; set; }

        public CaseExportId()
        {
        }
    }
}
