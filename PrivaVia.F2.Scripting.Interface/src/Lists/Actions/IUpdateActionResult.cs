/*
 * List action result for an update: a Guid, the record's field values, and a new-record flag.
 */
using System;
using System.Collections.Generic;

namespace PrivaVia.F2.Scripting.Interface.Lists.Actions
{
    public interface IUpdateActionResult : IListActionResult
    {
        Guid Id { get; }
        IReadOnlyDictionary<object, object> Record { get; }

        // new or existing record
        bool NewRecord { get; }
    }
}
