using System;

using Rebus.Transport;

namespace PrivaVia.Rebus
{
    /// <summary>
    /// Iniitiates a new (decoupled) message context for the current thread within the scope of its existence.
    /// There is no fancy logic in this class (its only 3 lines of code). Its mere purpose of this class is to handle the clearing
    /// and resetting for the ambient only.
    /// </summary>
    public class RebusContextDecoupler
        : IDisposable
    {
        private ITransactionContext Context
        {
            get;
            set;
        }

        public RebusContextDecoupler()
        {
            // Saves the ambient context, then clears it, so sends inside the scope are not in the
            // current transaction.
            Context = AmbientTransactionContext.Current;
            AmbientTransactionContext.SetCurrent(null);
        }

        //Restores the context
        public void Dispose()
        {
            // Restores whatever was current at construction, including null.
            AmbientTransactionContext.SetCurrent(Context);
        }
    }
}
