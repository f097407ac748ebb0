/*
 * Contract for page tracking: the current page may be null, while the highest visited page is
 * always present.
 */
using PrivaVia.F2.SelfService.Common.DataTypes;
using System.ComponentModel.DataAnnotations;

namespace PrivaVia.F2.SelfService.Common
{
    public interface IHaveCurrentPage
    {
        int? CurrentPage { get; set; }
        int MaxPageVisited { get; set; }
    }
}
