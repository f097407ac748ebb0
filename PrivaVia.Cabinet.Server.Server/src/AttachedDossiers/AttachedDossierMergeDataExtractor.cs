/*
 * Flattens an attached dossier into a hashtable of merge fields keyed with the 'attacheddossier_'
 * prefix. It uses the shared object-to-hashtable conversion and can HTML-escape the values.
 */
using PrivaVia.Product.F2.Common;
using PrivaVia.Utility;
using System.Collections;

namespace PrivaVia.Cabinet.Server.Server.AttachedDossiers
{
    public class AttachedDossierMergeDataExtractor
    {
        public AttachedDossierMergeDataExtractor()
        {
        }
        /// <summary>
        /// Extracts attachedDossier data as a hashtable with keys prefixed with 'attacheddossier_'
        /// </summary>
        public Hashtable ExtractMergeData(AttachedDossier attachedDossier, bool htmlEscapeMergefields = false)
        {
            Hashtable hash = HashtableUtil.ConvertObjectToHashtable(attachedDossier, true, false,true, "attacheddossier_", "", true, htmlEscapeMergefields);
            return hash;
        }
    }
}
