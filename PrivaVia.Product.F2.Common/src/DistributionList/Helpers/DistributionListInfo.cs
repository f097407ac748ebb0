namespace PrivaVia.Product.F2.Common.DistributionList.Helpers
{
    /// <summary>
    /// Flattened view of a distribution list party, carrying only the fields the list operations
    /// need.
    /// </summary>
    public class DistributionListInfo
    {
        private readonly bool? _isActive;

        //EsdhParty model variables
        public int? DocId { get; set; } //this will be used to id the DL's [not added here Id, CreatedDate, OfficialName, IntranetId, Crud, SynHashH]
        public string Name { get; set; } //Set
        public string SynchronizationKey { get; set; } //Set
        public bool IsPrivate { get; set; } //Set
        /// <summary>
        /// A null active state counts as active. Lists built from an EsdhParty always report true
        /// here.
        /// </summary>
        public bool IsActive => _isActive.GetValueOrDefault(true);

        public DistributionListInfo(int? docId, string name, string synchronizationKey, bool isPrivate, bool? isActive)
        {
            DocId = docId;
            Name = name;
            SynchronizationKey = synchronizationKey;
            IsPrivate = isPrivate;
            _isActive = isActive;
        }

        /// <summary>
        /// This constructor never sets _isActive, so IsActive is always true even for a deactivated
        /// party.
        /// </summary>
        public DistributionListInfo(EsdhParty party)
        {
            DocId = party.DocId;
            Name = party.Name;
            SynchronizationKey = party.SynchronizationKey;
            IsPrivate = party.IsPrivate;
        }
    }    
}
