/*
 * Identifies an Office file request by document node, version and client kind. The parameterless
 * constructor is marked obsolete as serialization-only, so other code should set all three values
 * through the three-argument constructor.
 */
using System;
using PrivaVia.Client;

namespace PrivaVia.Product.F2.Common.Documents
{
    public class GetOfficeFileArgs
    {
        public long DocumentNodeId { get; set; }
        public short Version { get; set; }
        public ClientEnum Client { get; set; }

        [Obsolete("For serialization only")]
        public GetOfficeFileArgs()
        {
        }

        public GetOfficeFileArgs(long documentNodeId, short version, ClientEnum client)
        {
            DocumentNodeId = documentNodeId;
            Version = version;
            Client = client;
        }
    }
}
