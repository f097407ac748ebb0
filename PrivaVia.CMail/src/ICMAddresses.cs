using System;
using System.Collections;
using System.Collections.Generic;

namespace PrivaVia.CMail
{
    /// <summary>
    /// Interface for a list of simple addresses.
    /// A mailbox can have one or more addresses.
    /// </summary>
    public interface ICMAddresses : IEnumerable<ICMAddress>, IDisposable
    {
        /// <summary>
        /// Add an address to the list.
        /// </summary>
        /// <param name="smtpAddress"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        ICMAddress Add(string smtpAddress, string name = null);


        /// <summary>
        /// Remove/Delete an address from the list.
        /// </summary>
        /// <param name="address"></param>
        bool Remove(ICMAddress address);
    }
} // namespace
