/*
 * Adds access data to a node: an inherit-from-parent flag and an access party list annotated
 * non-null.
 */
using PrivaVia.Product.F2.Common.Interfaces;
using CPort.Domain.Report;
using System.Collections.Generic;

namespace CPort.Domain.Interfaces
{
    public interface INodeAccessInfoProvider : INodeId
    {
        bool InheritAccessFromParentHieracy { get; set; }

        [JetBrains.Annotations.NotNull]
        List<AccessParty> AccessParties { get; set; }
    }
}
