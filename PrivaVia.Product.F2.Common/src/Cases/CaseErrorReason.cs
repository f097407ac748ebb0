/*
 * Supplies case-specific error reasons. Each property getter calls CreateErrorReason on every read
 * with its fixed key, such as CaseOpen or Locked.
 */
using PrivaVia.ErrorHandling;

namespace PrivaVia.Product.F2.Common.Cases
{
    public class CaseErrorReason : ErrorReason
    {
        public static ErrorReason Open
        {
            get { return CreateErrorReason("CaseOpen"); }
        }
        public static ErrorReason Closed
        {
            get { return CreateErrorReason("CaseClosed"); }
        }
        public static ErrorReason Locked
        {
            get { return CreateErrorReason("Locked"); }
        }
    }
}
