/*
 * Names the dossier node whose dispatch log is wanted.
 */
namespace PrivaVia.Product.F2.Common.OutputManager {
    public class GetDispatchLogArgs {
        public long DossierNodeId { get; set; }
    }
}
