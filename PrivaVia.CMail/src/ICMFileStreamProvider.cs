using System.Linq;
using System.IO;

namespace PrivaVia.CMail
{
    /// <summary>
    /// Interface for a file provider loading from a stream
    /// </summary>
    public interface ICMFileStreamProvider : ICMFileProvider
    {
        /// <summary>
        /// Load the mail from a stream
        /// </summary>
        /// <param name="stream"></param>
        /// <param name="session">A parameter used as a reference to a calling exchange import/export session</param>
        /// <returns></returns>
        ICMMail LoadFromStream(Stream stream, ICMSession session = null);
    }
}
