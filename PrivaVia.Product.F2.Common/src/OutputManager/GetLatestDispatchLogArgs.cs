/*
 * Names the dossier node whose latest dispatch log entry is wanted.
 */
namespace PrivaVia.Product.F2.Common.OutputManager {
    public class GetLatestDispatchLogArgs {
        public long DossierNodeId { get; set; }
    }
}
