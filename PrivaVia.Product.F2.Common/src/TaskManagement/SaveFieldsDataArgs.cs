/*
 * Wraps the record data to save with its list actions and a lock key; the matching result type
 * carries no data.
 */
using PrivaVia.Product.F2.Common.Extensions;
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.TaskManagement
{
    public class SaveFieldsDataArgs
    {
        public ExtensionRecordDTO Data { get; set; }
        public List<ExtensionListUpdateArgs.ListAction> ListActions { get; set; }
        public string LockKey { get; set; }
    }

    public class SaveFieldsDataResult
    {
    }
}
