/*
 * Lets a caller switch transactional task execution on or off, check whether it completed, and
 * read error messages as strings.
 */
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.TaskManagement
{
    public interface ICheckTransactionalComplete
    {
        bool TransactionalTaskExecution { get; set; }

        bool TransactionalComplete();

        IEnumerable<string> GetErrorMessages();
    }
}
