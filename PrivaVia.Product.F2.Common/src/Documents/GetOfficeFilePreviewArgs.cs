using System;
using PrivaVia.Client;

namespace PrivaVia.Product.F2.Common.Documents
{
    /// <summary>
    /// Same fields as GetOfficeFileArgs in a separate type for preview requests; the constructor
    /// passes every value to the base.
    /// </summary>
    public class GetOfficeFilePreviewArgs : GetOfficeFileArgs
    {
        [Obsolete("For serialization only")]
        public GetOfficeFilePreviewArgs()
        {
        }

        public GetOfficeFilePreviewArgs(long documentNodeId, short version, ClientEnum client) : base(documentNodeId, version, client)
        {
        }
    }
}
