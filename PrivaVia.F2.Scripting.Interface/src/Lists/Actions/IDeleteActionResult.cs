/*
 * List action result for a deletion, identifying the record by Guid.
 */
using System;

namespace PrivaVia.F2.Scripting.Interface.Lists.Actions
{
    public interface IDeleteActionResult : IListActionResult
    {
        Guid Id { get; }
    }
}
