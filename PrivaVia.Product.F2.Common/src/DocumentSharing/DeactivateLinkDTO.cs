/*
 * Returns the time until which the deactivated link was active.
 */
using System;

namespace PrivaVia.Product.F2.Common.DocumentSharing
{
    public class DeactivateLinkDTO
    {
        public DateTime ActiveTo { get; set; }
    }
}
