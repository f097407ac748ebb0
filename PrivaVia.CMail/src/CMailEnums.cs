/*
 * Error modes are flags that can be combined, such as Exception | Log giving 3. The second enum
 * lists meeting response states.
 */
namespace PrivaVia.CMail
{
    /// <summary>
    /// Error modes
    /// </summary>
    [System.Flags()]
    public enum CMailErrorMode
    {
        None = 0,
        Exception = 1,
        Log = 2,
    }

    public enum CMeetingResponseType
    {
        Unknown = 0,
        Organizer = 1,
        Tentative = 2,
        Accept = 3,
        Decline = 4,
        NoResponseReceived = 5,
    }
} // namespace
