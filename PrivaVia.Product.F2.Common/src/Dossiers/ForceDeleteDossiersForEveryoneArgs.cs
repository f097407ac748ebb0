/*
 * Wraps a batch of single-dossier force-delete arguments in one array. The params constructor
 * stores the array it is given. The IEnumerable constructor turns its input into an array first,
 * so a null sequence throws ArgumentNullException from ToArray.
 */
using System.Collections.Generic;
using System.Linq;

namespace PrivaVia.Product.F2.Common.Dossiers
{
    public class ForceDeleteDossiersForEveryoneArgs
    {
        public ForceDeleteDossierForEveryoneArgs[] DossiersToDelete { get; set; }

        [System.Obsolete("For serialization only")]
        public ForceDeleteDossiersForEveryoneArgs()
        {
        }

        public ForceDeleteDossiersForEveryoneArgs(params ForceDeleteDossierForEveryoneArgs[] dossiersToDelete)
        {
            DossiersToDelete = dossiersToDelete;
        }

        public ForceDeleteDossiersForEveryoneArgs(IEnumerable<ForceDeleteDossierForEveryoneArgs> dossiersToDelete) : this(dossiersToDelete.ToArray())
        {
        }
    }
}
