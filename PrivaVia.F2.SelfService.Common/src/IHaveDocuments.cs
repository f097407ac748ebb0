/*
 * Contract for a documents lookup in which each string key can map to several strings.
 */
using PrivaVia.F2.SelfService.Common.DataTypes;
using System.Linq;
using System.ComponentModel.DataAnnotations;

namespace PrivaVia.F2.SelfService.Common
{
    public interface IHaveDocuments
    {
        ILookup<string, string> Documents { get; set; }
    }
}
