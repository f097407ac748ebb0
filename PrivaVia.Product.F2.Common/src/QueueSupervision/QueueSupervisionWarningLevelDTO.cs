/*
 * Carries only the flag telling whether the user should be warned.
 */
namespace PrivaVia.Product.F2.Common.QueueSupervision
{
    public class QueueSupervisionWarningLevelDTO
    {
        public bool WarnUser { get; set; }
    }
}
