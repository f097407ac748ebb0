namespace PrivaVia.Product.F2.Common.OutputManager {
    /// <summary>
    /// The postal type and channel chosen for the remote print of a dossier, saved before it is sent.
    /// </summary>
    public class SaveDispatchArgs {
        public long DossierNodeId { get; set; }
        public PostalType PostalType { get; set; }
        public ChannelSelectionType Channel { get; set; }
    }
}
