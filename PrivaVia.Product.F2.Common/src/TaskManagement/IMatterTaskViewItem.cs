/*
 * Collection view item with an optional, settable extension row Guid.
 */
using System;

namespace PrivaVia.Product.F2.Common.TaskManagement
{
    public interface IMatterTaskViewItem : ICollectionViewItemIdentifier
    {
        Guid? ExtensionRowId { get; set; }
    }
}
