/*
 * Options for merging documents for selected parties, plus three argument types that implement
 * IMergeDocument. Of these three, only CreateDossierForMergePartyArgs carries data, a read-only Id
 * set in its constructor.
 */
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.Cases
{
    public class MergeDocumentsForPartiesArgs
    {
        public long? CaseNodeId { get; set; }

        public long DossierNodeId {get; set; }

        public List<long> SelectedParties { get; set; }

        public bool SetPartyAsReciever { get; set; }

        public bool SendToReceiver { get; set; }

        public bool SetPartyAsInvolved { get; set; }

        /// <summary>
        /// Fixed at false with no setter, so callers cannot turn postponement on.
        /// </summary>
        public bool PostponeMergePartyKeyWord => false;

        public EnumTypeItem PartyType { get; set; }

        public bool RemoveOriginalDossierFromCaseSelected { get; set; }

        public bool OnlyCopyAutomaticallyMergableDocuments { get; set; }
    }

    public class AddKeywordToDossierArgs : IMergeDocument
    {
    }

    public class RemoveDossierFromCaseArgs : IMergeDocument
    {
    }

    public class CreateDossierForMergePartyArgs : IMergeDocument
    {
        public long Id { get; }

        public CreateDossierForMergePartyArgs(long id)
        {
            this.Id = id;
        }
    }
}
