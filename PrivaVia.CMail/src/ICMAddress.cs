using System;

namespace PrivaVia.CMail
{
    /// <summary>
    /// Interface for a simple address
    /// </summary>
    public interface ICMAddress : IDisposable
    {
        /// <summary>
        /// The name may be absent, as Add defaults it to null.
        /// </summary>
        string SMTPAddress { get; set; }
        string Name { get; set; }
    }
} // namespace
