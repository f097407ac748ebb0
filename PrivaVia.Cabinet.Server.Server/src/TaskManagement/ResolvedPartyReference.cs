/*
 * Lets callers handle one resolved party or a list of them alike, through Count and ForEach. The
 * single form is built through NewOrNull, so a null party gives no reference at all. The list form
 * drops null entries.
 */
using PrivaVia.Product.F2.Common;

using System;
using System.Collections.Generic;
using System.Linq;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement
{
    public abstract class ResolvedPartyReference
    {
        public abstract int Count { get; }
        public abstract void ForEach(Action<EsdhParty> handler);
    }

    public class ResolvedSinglePartyReference : ResolvedPartyReference
    {
        public EsdhParty Party { get; protected set; }

        public ResolvedSinglePartyReference(EsdhParty p)
        {
            Party = p;
        }

        public override int Count => 1;

        public override void ForEach(Action<EsdhParty> handler)
        {
            handler(Party);
        }

        /// <summary>
        /// Returns null rather than wrapping a null party.
        /// </summary>
        public static ResolvedSinglePartyReference NewOrNull(EsdhParty p)
        {
            if (p == null)
                return null;

            return new ResolvedSinglePartyReference(p);
        }
    }

    public class ResolvedListPartyReference : ResolvedPartyReference
    {
        public List<EsdhParty> Parties { get; protected set; }

        public ResolvedListPartyReference(List<EsdhParty> parties)
        {
            // A null list gives an empty one; otherwise nulls are filtered into a new list. For
            // example, [a, null, b] gives Count 2.
            if (parties == null)
                Parties = new List<EsdhParty>();
            else
                Parties = parties.Where(p => p != null).ToList();
        }

        public override int Count => Parties.Count;

        public override void ForEach(Action<EsdhParty> handler)
        {
            foreach (EsdhParty p in Parties)
                handler(p);
        }
    }
}
