/*
 * Points to an Excel template by node id and carries its title.
 */
namespace CPort.Domain.Report
{
    public class ReportExcelTemplateInfo
    {
        public long TemplateNodeId { get; set; }
        public string Title { get; set; }
    }
}
