/*
 * Supplies an IAdvancedApi for DummyBus in which only SyncBus is usable; reading any other
 * property throws NotImplementedException.
 */
using System;

using Rebus.Bus.Advanced;
using Rebus.DataBus;

namespace PrivaVia.Rebus
{
    public partial class DummyAdvancedApi : IAdvancedApi
    {
        private readonly ISyncBus _syncBus;

        /// <summary>
        /// Builds the DummySyncBus once here, so every read of SyncBus returns the same instance
        /// over the given bus.
        /// </summary>
        public DummyAdvancedApi(DummyBus bus)
        {
            _syncBus = new DummySyncBus(bus);
        }

        public IDataBus DataBus
        {
            get { throw new NotImplementedException(); }
        }

        public IRoutingApi Routing
        {
            get { throw new NotImplementedException(); }
        }

        public ISyncBus SyncBus
        {
            get { return _syncBus; }
        }

        public ITopicsApi Topics
        {
            get { throw new NotImplementedException(); }
        }

        public ITransportMessageApi TransportMessage
        {
            get { throw new NotImplementedException(); }
        }

        public IWorkersApi Workers
        {
            get { throw new NotImplementedException(); }
        }
    }
}
