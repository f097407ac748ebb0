/*
 * Holds a root macaroon together with its discharge macaroons. The single-discharge constructor
 * wraps its argument in a one-element array, while the other copies the sequence into a new array;
 * only subclasses can reassign either.
 */
using System.Collections.Generic;
using System.Linq;
using Macaroons;

namespace PrivaVia.Cabinet.Server.Server
{
    public class MacaroonCredentials
    {
        public Macaroon Root
        {
            get;
            protected set;
        }
        public Macaroon[] Discharges
        {
            get;
            protected set;
        }

        public MacaroonCredentials(Macaroon root, Macaroon discharge)
        {
            Root = root;
            Discharges = new []{ discharge };
        }
        public MacaroonCredentials(Macaroon root, IEnumerable<Macaroon> discharges)
        {
            Root = root;
            Discharges = discharges.ToArray();
        }
    }
}
