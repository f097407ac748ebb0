using System;

namespace PrivaVia.CMail
{
    /// <summary>
    /// Interface for all providers
    /// </summary>
    public interface ICMDataAttachment : ICMAttachment, IDisposable
    {
        /// <summary>
        /// Get the mail as a byte array
        /// </summary>
        /// <returns></returns>
        byte[] GetData();
    }
}
