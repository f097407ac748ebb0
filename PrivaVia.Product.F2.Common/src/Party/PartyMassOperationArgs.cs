/*
 * Identifies one party for a mass operation by doc id, doc search id and name. The three-argument
 * constructor sets all values at once, though the properties stay settable.
 */
using System;

namespace PrivaVia.Product.F2.Common.Party
{
    public class PartyMassOperationArgs
    {
        public int DocId { get; set; }
        public int DocSearchId { get; set; }
        public string Name { get; set; }

        /// <summary>
        /// For serialization only.
        /// </summary>
        [Obsolete("For serialization only")]
        public PartyMassOperationArgs() { }

        public PartyMassOperationArgs(int docId, int docSearchId, string name)
        {
            DocId = docId;
            DocSearchId = docSearchId;
            Name = name;
        }
    }
}
