/*
 * Lists the keys of the shared links to deactivate.
 */
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.DocumentSharing
{
    public class DeactivateLinkArgs
    {
        public List<string> Keys { get; set; }
    }
}
