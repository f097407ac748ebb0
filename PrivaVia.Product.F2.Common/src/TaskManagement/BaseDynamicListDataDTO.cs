/*
 * Base for dynamic-list rows, holding only an optional extension row id.
 */
using System;

namespace PrivaVia.Product.F2.Common.TaskManagement;

public class BaseDynamicListDataDTO
{
    public Guid? ExtensionRow_Id { get; set; }
}
