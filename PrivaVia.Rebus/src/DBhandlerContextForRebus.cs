/*
 * Gives database code a key-value store tied to the Rebus transaction of the message being
 * handled, by reading and writing MessageContext.Current.TransactionContext.Items. Outside message
 * handling there is no such context, so reads return null and writes are dropped, each with a
 * logged warning.
 */
using PrivaVia.Database;
using PrivaVia.Log;

using Rebus.Logging;
using Rebus.Pipeline;

using log4net;

namespace PrivaVia.Rebus
{
    /// <summary>
    /// Attempts to gets items from the transaction's context
    /// </summary>
    public class DBhandlerContextForRebus : IDBHandlerContext
    {
        private static PrivaVia.Log.ILog Logger = PrivaVia.Log.LogManager.GetLogger(typeof(DBhandlerContextForRebus));
        #region IDBHandlerContext Members

        public object this[string key]
        {
            get
            {
                // Both the message context and its transaction context must exist; otherwise a
                // warning is logged and null is returned.
                if (MessageContext.Current == null ||
                    MessageContext.Current.TransactionContext == null)
                {
                    Logger.Warn("No message context while looking up " + key);
                    return null;
                }
                else if (!MessageContext.Current.TransactionContext.Items.ContainsKey(key))
                    return null;


                // A missing key and a key stored with a null value both yield null here;
                // ContainsKey tells them apart.
                return MessageContext.Current.TransactionContext.Items[key];
            }
            set
            {
                if (MessageContext.Current == null ||
                    MessageContext.Current.TransactionContext == null)
                {
                    Logger.Warn("No message context while looking up " + key);
                    return;
                }

                MessageContext.Current.TransactionContext.Items[key] = value;
            }
        }

        /// <summary>
        /// Returns false without logging when no transaction context exists.
        /// </summary>
        public bool ContainsKey(string key)
        {
            if (MessageContext.Current == null || MessageContext.Current.TransactionContext == null)
                return false;

            return MessageContext.Current.TransactionContext.Items.ContainsKey(key);
        }

        #endregion IDBHandlerContext Members
    }
}
