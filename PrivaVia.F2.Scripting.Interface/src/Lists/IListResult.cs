using System;
using System.Collections.Generic;

using PrivaVia.F2.Scripting.Interface.Lists.Actions;
using PrivaVia.F2.Scripting.Interface.Values;

namespace PrivaVia.F2.Scripting.Interface.Lists
{
    // TemPurposed Name (metaFileName) and records must originate from orig-functions, not manual action-implementation,
    // also OrigRecordIds must be read-only resulting from openNewList-function exlusively
    public interface IListResult
    {
        string? Name { get; }
        // must happen through openOrigList()
        IEnumerable<Guid> OrigRecordIds { get; }

        // only results of
        //  * append()
        //  * delete()
        //  * update()
        IEnumerable<IListActionResult> Actions { get; }
    }
}
