/*
 * Arguments naming the dossier node whose dispatch info is requested; the parameterless
 * constructor is only for serialization.
 */
namespace PrivaVia.Product.F2.Common.NgDP
{
    public class GetNgDPDispatchInfoArgs
    {
        public long DossierNodeId { get; set; }

        [System.Obsolete("For serialization only")]
        public GetNgDPDispatchInfoArgs()
        {
            // Needed for serialization! Do not use...
        }

        public GetNgDPDispatchInfoArgs(long dossierNodeId)
        {
            DossierNodeId = dossierNodeId;
        }
    }
}
