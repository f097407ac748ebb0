using System.Linq;

namespace PrivaVia.CMail
{
    /// <summary>
    /// Interface for a file provider loading a string
    /// </summary>
    public interface ICMFileStringProvider : ICMFileProvider
    {
        /// <summary>
        /// Load from a string
        /// </summary>
        /// <param name="str"></param>
        /// <param name="session">A parameter used as a reference to a calling exchange import/export session</param>
        /// <returns></returns>
        ICMMail LoadFromString(string str, ICMSession session = null);
    }
}
