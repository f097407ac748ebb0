using System.Linq;
using CPort.Domain;
using CPort.Domain.Enums;
using CPort.Domain.Interfaces;
using CPort.Domain.Report;

namespace PrivaVia.Cabinet.Server.Server.CPort.ReportData.Mappers
{
  /// <summary>
  /// Represent an interface for ReportDataConverter
  /// </summary>
  public interface IReportDataConverter
  {
    /// <summary>
    /// Converts ReportDataDTO to an Excel representation
    /// </summary>
    byte[] ToExcel(ReportDataDTO data);
    /// <summary>
    /// Copies columns from ReportDataDTO into template and produces an Excel representation
    /// </summary>
    byte[] ToExcelUsingTemplate(ReportDataDTO data, IExcelTemplateProvider templateProvider);
  }
}
