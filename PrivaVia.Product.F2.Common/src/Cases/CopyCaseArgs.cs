/*
 * Requests a copy of one case. The parameterless constructor is marked obsolete so that code uses
 * the other constructor, which defaults SkipDuplicateTitleCheck to false.
 */
using System;

namespace PrivaVia.Product.F2.Common.Cases
{
    public class CopyCaseArgs
    {
        public long CaseNodeId { get; set; }
        public bool SkipDuplicateTitleCheck { get; set; }

        /// <summary>
        /// For serialization only
        /// </summary>
        [Obsolete("For serialization only")]
        public CopyCaseArgs()
        {
        }

        public CopyCaseArgs(long caseNodeId, bool skipDuplicateTitleCheck = false)
        {
            CaseNodeId = caseNodeId;
            SkipDuplicateTitleCheck = skipDuplicateTitleCheck;
        }
    }
}
