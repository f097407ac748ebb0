/*
 * Plain settable implementation of ISenderContactInformation: name, phone, e-mail and whether the
 * case is followed online.
 */
using PrivaVia.Utility;

namespace PrivaVia.F2.SelfService.Common
{
    public class SenderContactInformation : ISenderContactInformation
    {
        public string FullName { get; set; }
        public PhoneNumber PhoneNumber { get; set; }
        public EMail EMail { get; set; }
        public bool FollowCaseOnline { get; set; }
    }
}
