/*
 * Names the dossier node whose dispatch is to be recalled.
 */
namespace PrivaVia.Product.F2.Common.OutputManager {
    public class RecallDispatchArgs {
        public long DossierNodeId { get; set; }
    }
}
