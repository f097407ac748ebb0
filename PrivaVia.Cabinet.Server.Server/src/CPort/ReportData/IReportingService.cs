using System.Collections.Generic;
using CPort.Domain;
using CPort.Domain.Configuration;
using CPort.Domain.Report.Conditions;

namespace PrivaVia.Cabinet.Server.Server.CPort.ReportData
{
  /// <summary>
  /// Interface for ReportingService
  /// </summary>
  public interface IReportingService
  {
    /// <summary>
    /// Gets collection of ExcelTemplates
    /// </summary>
    IEnumerable<global::CPort.Domain.Report.ReportExcelTemplateInfo> GetExcelTemplates();

    /// <summary>
    /// Gets the report of the specified id and user
    /// </summary>
    ReportDataDTO GetReportData(long reportConfigurationId, List<ReportColumnConditionDTO> userConditions, int page = 0, int? pageSize = null);

    /// <summary>
    /// Gets the report of the specified id and user
    /// </summary>
    ReportDataDTO GetReportData(ConfigurationDTO configuration, List<ReportColumnConditionDTO> userConditions, int page = 0, int? pageSize = null);

    /// <summary>
    /// Gets a report row count of the specified id and user
    /// </summary>
    ReportDataInfoDTO GetDataRows(long reportConfigurationId, List<ReportColumnConditionDTO> userConditions);

    /// <summary>
    /// Gets a report row count of the specified id and user
    /// </summary>
    ReportDataInfoDTO GetDataRows(ConfigurationDTO configuration, List<ReportColumnConditionDTO> userConditions);

    /// <summary>
    /// Gets the report of the specified id and user, in excel format
    /// </summary>
    byte[] GetReportInExcel(long reportConfigurationId, List<ReportColumnConditionDTO> userConditions);

    /// <summary>
    /// Gets the report of the specified id and user, in excel format
    /// </summary>
    byte[] GetReportInExcel(ConfigurationDTO configuration, List<ReportColumnConditionDTO> userConditions);
  }
}
