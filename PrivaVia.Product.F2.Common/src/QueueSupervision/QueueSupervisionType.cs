/*
 * Queue supervision states; Undefined is first and so is 0, the default.
 */
namespace PrivaVia.Product.F2.Common.QueueSupervision {
    public enum QueueSupervisionType {
        Undefined,
        Queued,
        Error
    }
}
