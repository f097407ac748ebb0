/*
 * Exposes a settable Excel template reference, which configurations implement through
 * IConfiguration.
 */
using CPort.Domain.Report;

namespace CPort.Domain.Interfaces
{
    public interface IExcelTemplateProvider
    {
        public ReportExcelTemplateInfo Template { get; set; }
    }
}
