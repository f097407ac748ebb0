/*
 * Contract for records that carry a GUID as a readable, settable string.
 */
using System.ComponentModel.DataAnnotations;

namespace PrivaVia.F2.SelfService.Common.DataTypes
{
    public interface IRecord
    {
        string Record__Guid { get; set; }
    }
}
