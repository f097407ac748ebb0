/*
 * Read-only map from page number to a visibility flag.
 */
using System.Collections.Generic;

namespace PrivaVia.F2.SelfService.Common
{
    public interface IHavePageVisibility
    {
        Dictionary<int, bool> GetPageVisibility { get; }
    }
}
