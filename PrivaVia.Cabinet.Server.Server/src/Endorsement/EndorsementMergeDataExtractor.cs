/*
 * Flattens an endorsement's properties into a Hashtable of merge fields whose keys carry the
 * "remark_" prefix, optionally HTML-escaping the values.
 */
using PrivaVia.Database;
using PrivaVia.Utility;
using System.Collections;

namespace PrivaVia.Cabinet.Server.Server.Endorsement
{
    class EndorsementMergeDataExtractor
    {
        public Hashtable ExtractMergeData(Endorsement endorsement, bool htmlEscapeMergefields = false)
        {
            var table = HashtableUtil.ConvertObjectToHashtable(endorsement, true, false, true, "remark_", "", false, htmlEscapeMergefields: htmlEscapeMergefields);
            return table;
        }
    }
}
