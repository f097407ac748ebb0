using PrivaVia.Product.F2.Common.DossierOperations;

namespace PrivaVia.Product.F2.Common.OutputManager
{
    /// <summary>
    /// Arguments for dispatching a dossier through the output manager, with the chosen channel and
    /// postal type.
    /// </summary>
    public class DispatchArgs : SendWithCheckArgs
    {
        public ChannelSelectionType SelectedChannel { get; set; }

        public PostalType SelectedPostalType { get; set; }

        [System.Obsolete("For serialization only!")]
        public DispatchArgs()
        {
        }

        public DispatchArgs(long dossierNodeId, bool closeDossier, ChannelSelectionType selectedChannel, PostalType selectedPostalType)
        {
            DossierNodeId = dossierNodeId;
            CloseDossier = closeDossier;
            SelectedChannel = selectedChannel;
            SelectedPostalType = selectedPostalType;
        }
    }
}
