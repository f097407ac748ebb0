/*
 * Internal argument type with no members beyond a parameterless constructor.
 */
namespace PrivaVia.Product.F2.Common.QueueSupervision
{
    internal class GetQueueSupervisionItemsArgs
    {
        public GetQueueSupervisionItemsArgs()
        {
        }
    }
}
