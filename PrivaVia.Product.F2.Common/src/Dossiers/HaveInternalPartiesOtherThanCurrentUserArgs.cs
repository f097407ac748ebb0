/*
 * Lists the dossier node ids to check for internal parties other than the current user. The public
 * constructor rejects a null list with ArgumentNullException, and the parameterless one is for
 * serialization only.
 */
using PrivaVia.Utility;
using System;
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.Dossiers
{
    public class HaveInternalPartiesOtherThanCurrentUserArgs
    {
        public List<long> DossierNodeIds { get; set; }

        [Obsolete("For serialization only!")]
        public HaveInternalPartiesOtherThanCurrentUserArgs()
        {
        }

        public HaveInternalPartiesOtherThanCurrentUserArgs(List<long> dossierNodeIds)
        {
            DossierNodeIds = dossierNodeIds ?? throw new ArgumentNullException(nameof(dossierNodeIds));
        }
    }
}
