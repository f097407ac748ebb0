/*
 * Wraps the archive log entries of an approval process in one array.
 */
namespace PrivaVia.Product.F2.Common.ApprovalProcess
{
    public class ApprovalProcessLogEntriesDTO
    {
        public ArchiveLogEntry[] ArchiveLogEntries { get; set; }

        public ApprovalProcessLogEntriesDTO()
        {
        }
    }
}
