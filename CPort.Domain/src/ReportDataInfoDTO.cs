/*
 * Holds only a total row count, as a 64-bit integer.
 */
namespace CPort.Domain
{
    public class ReportDataInfoDTO
    {
        public long TotalRows { get; set; }
    }
}
