using System.Management;

using PrivaVia.Log;
using PrivaVia.Windows.Utility;

namespace PrivaVia.Windows.ProcessUtility
{
    /// <summary>
    /// Carries one piece of received text; Data is set only by the constructor and may be null.
    /// </summary>
    public class DataReceivedExEventArgs
    {
        /// <summary>The piped data of the event.</summary>
        public string Data { get; private set; }

        /// <summary>Constructs the DataReceivedExEventArgs.</summary>
        public DataReceivedExEventArgs(string data) { Data = data; }
    }
}
