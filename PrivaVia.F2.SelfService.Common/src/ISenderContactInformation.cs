/*
 * Read-only sender details: a full name, an EMail value and a flag for following the case online.
 */
using PrivaVia.F2.SelfService.Common.DataTypes;
using PrivaVia.Utility;
using System.ComponentModel.DataAnnotations;

namespace PrivaVia.F2.SelfService.Common
{
    public interface ISenderContactInformation
    {
        string FullName { get; }
        EMail EMail { get; }
        bool FollowCaseOnline { get; }
    }
}
