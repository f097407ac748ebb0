/*
 * Contract for a disposable collection of mail items in one store, queried by search arguments.
 */
using System;
using System.Collections.Generic;

namespace PrivaVia.CMail
{
    public interface ICMItems : IDisposable
    {
        ICMStore Store { get; }

        int Count { get; }

        List<string> GetItemIds(SearchArgs args);
        IEnumerable<ICMMail> GetItems(SearchArgs args);
    }
}
