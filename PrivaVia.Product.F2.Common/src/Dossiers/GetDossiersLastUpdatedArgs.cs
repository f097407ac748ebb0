/*
 * Request and response for looking up last-updated information per dossier. The request holds node
 * ids. The response holds pairs of node id and LastUpdatedByInfo in an XML-serializable list. Both
 * public constructors reject a null list with ArgumentNullException. The parameterless
 * constructors are marked Obsolete and exist only for serialization, which is the one way the
 * properties can end up null.
 */
using PrivaVia.Utility;
using System;
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.Dossiers
{
    public class GetDossiersLastUpdatedArgs
    {
        public List<long> DossierNodeIds { get; set; }

        [Obsolete("For serialization only!")]
        public GetDossiersLastUpdatedArgs()
        {
        }

        public GetDossiersLastUpdatedArgs(List<long> dossierNodeIds)
        {
            DossierNodeIds = dossierNodeIds ?? throw new ArgumentNullException(nameof(dossierNodeIds));
        }
    }

    public class GetDossiersLastUpdatedResult
    {
        public List<XmlSerializableKeyValuePair<long, F2Dossier.LastUpdatedByInfo>> Infos { get; set; }

        [Obsolete("For serialization only!")]
        public GetDossiersLastUpdatedResult()
        {
        }

        public GetDossiersLastUpdatedResult(List<XmlSerializableKeyValuePair<long, F2Dossier.LastUpdatedByInfo>> infos)
        {
            Infos = infos ?? throw new ArgumentNullException(nameof(infos));
        }
    }
}
