/*
 * Returns one pair per dossier, pairing its node id with a bool answer, in an XML-serializable
 * list. The public constructor rejects a null list with ArgumentNullException, and the Obsolete
 * parameterless constructor exists only for serialization.
 */
using PrivaVia.Utility;
using System;
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.Dossiers
{
    public class HaveInternalPartiesOtherThanCurrentUserResult
    {
        public List<XmlSerializableKeyValuePair<long, bool>> HaveInternalPartiesOtherThanCurrentUserResults { get; set; }

        [Obsolete("For serialization only!")]
        public HaveInternalPartiesOtherThanCurrentUserResult()
        {
        }

        public HaveInternalPartiesOtherThanCurrentUserResult(List<XmlSerializableKeyValuePair<long, bool>> haveInternalPartiesOtherThanCurrentUserResults)
        {
            HaveInternalPartiesOtherThanCurrentUserResults = haveInternalPartiesOtherThanCurrentUserResults ?? throw new ArgumentNullException(nameof(haveInternalPartiesOtherThanCurrentUserResults));
        }
    }
}
