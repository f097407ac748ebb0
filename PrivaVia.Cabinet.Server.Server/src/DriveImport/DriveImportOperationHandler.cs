/*
 * Creates, lists, advances and deletes drive import operations stored in a database table, on
 * behalf of one user. New operations are stamped with that user's staff id. Pending and running
 * operations are handed out one at a time for execution. Deletes go through raw SQL so they can
 * skip operations that are running.
 */
using PrivaVia.Database;
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.DriveImport;
using System.Collections.Generic;
using System.Linq;

namespace PrivaVia.Cabinet.Server.Server.DriveImport
{
  public class DriveImportOperationHandler
  {
    private EsdhUserInfo _uinf;
    private GenericHandler<DriveImportOperation> _handler;
    private DBHandler _db;

    public DriveImportOperationHandler(EsdhUserInfo uinf)
    {
      _uinf = uinf;
      _handler = new GenericHandler<DriveImportOperation>(null, null, null);
      _db = new DBHandler();
    }

    public void AddImportOperation(DriveImportOperation operation)
    {
      operation.OperationCreatedBy = _uinf.StaffId;
      _handler.Create(operation);
    }

    public bool RemoveImportOperation(long operationId)
    {
      const string sql = @"
delete from DriveImportOperation
where 
  id = @param1
  and operationStatus not in (@param2, @param3);
select @@rowcount;
";
      // The row is kept while it is Indexing or Importing, so false means either an unknown id or
      // a running operation.
      var dr = (int)_db.ExecuteScalar(sql, operationId, DriveImportOperation.OperationStatusTypes.Indexing, DriveImportOperation.OperationStatusTypes.Importing);
      return dr > 0;
    }

    public List<DriveImportOperation> GetAllOperations()
    {
      return _handler.ReadAll("id asc");
    }

    public IEnumerable<DriveImportOperation> GetOperationsForExecution()
    {
      const string where = "operationStatus in (@pending, @indexing, @importing)";
      const string order = "operationStatus desc, id asc";
      var parms = new Dictionary<string, object>
      {
        {"pending", DriveImportOperation.OperationStatusTypes.Pending },
        {"indexing", DriveImportOperation.OperationStatusTypes.Indexing },
        {"importing", DriveImportOperation.OperationStatusTypes.Importing }
      };

      // Each pass re-reads the first match, taking higher status values first and then the lowest
      // id. The caller must move each yielded operation out of these statuses, for example through
      // UpdateOperationStatus, or the same operation is yielded again.
      while(true)
      {
        var operation = _handler.Read(where, parms, 1, order).FirstOrDefault();
        if (operation == null) break;

        yield return operation;
      }
    }

    public void UpdateOperationStatus(long operationId, DriveImportOperation.OperationStatusTypes status, string statusText = null)
    {
      // First throws when no operation has this id. A null statusText also clears any earlier
      // text.
      var operation = _handler.Read("id = @param1", operationId).First();
      operation.OperationStatus = status;
      operation.OperationStatusText = statusText;
      _handler.Update(operation);
    }
  }
}
