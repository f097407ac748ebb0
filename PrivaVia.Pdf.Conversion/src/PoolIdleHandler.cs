/*
 * Defines a delegate type for a callback that is handed an ISlaveProcessPool.
 */
using PrivaVia.Pdf.Common.Multiprocessing;

namespace PrivaVia.Pdf.Conversion
{
    public delegate void PoolIdleHandler(ISlaveProcessPool pool);
}
