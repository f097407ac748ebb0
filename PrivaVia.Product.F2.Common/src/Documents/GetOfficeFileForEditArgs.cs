using System;
using PrivaVia.Client;

namespace PrivaVia.Product.F2.Common.Documents
{
    /// <summary>
    /// Same fields as GetOfficeFileArgs in a separate type for edit requests; the constructor
    /// passes every value to the base.
    /// </summary>
    public class GetOfficeFileForEditArgs : GetOfficeFileArgs
    {
        [Obsolete("For serialization only")]
        public GetOfficeFileForEditArgs()
        {
        }

        public GetOfficeFileForEditArgs(long documentNodeId, short version, ClientEnum client) : base(documentNodeId, version, client)
        {
        }
    }
}
