using System.Data;
using System.Linq;
using CPort.Domain.Interfaces;

namespace PrivaVia.Cabinet.Server.Server.CPort.ReportData.Handlers
{
  /// <summary>
  /// Interface for ReportDataProvider
  /// </summary>
  public interface IReportDataProvider 
  {
    /// <summary>
    /// Fetches Query RowCount
    /// </summary>
    long FetchQueryRowCount();    

    /// <summary>
    /// Fetch Data from the specified provider, and page
    /// </summary>
    DataTable FetchData(int pageNumber, int? pageSize);
  }
}
