namespace PrivaVia.Product.F2.Common.Party
{
    /// <summary>
    /// Arguments covering all information for saving to a party object..
    /// </summary>
    public class SavePartyInfoArgs
    {
        /// <summary>
        /// The active doc-id we are saving info for.
        /// </summary>
        public int PartyDocId { get; set; }

        /// <summary>
        /// The ESDH-Party to save
        /// </summary>
        public EsdhParty Party { get; set; }

        /// <summary>
        /// Optional party fields data to save for the party
        /// </summary>
        public StringsKeyValuePair[] PartyFieldsData { get; set; }

        /// <summary>
        /// Pass the lock cookie key in here in case that the info editor is in flash dossiereditor context. ELse just leave null value.
        /// This flag is ONLY used in flash of course.
        /// </summary>
        public string LockKey { get; set; }
    }
}
