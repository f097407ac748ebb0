namespace PrivaVia.Product.F2.Common.ApprovalProcess
{
    /// <summary>
    /// Data Transfer Object for list of Approval Process
    /// </summary>
    public class ApprovalProcessesDTO
    {
        /// <summary>
        /// Holds the search form of each process, so the full-detail fields of ApprovalProcessDTO
        /// are not carried.
        /// </summary>
        public System.Collections.Generic.List<ApprovalProcessSearchDTO> ApprovalProcesses { get; set; }
        /// <summary>
        /// Default constructor
        /// </summary>
        public ApprovalProcessesDTO()
        {
            // Starts empty rather than null, so callers can add or enumerate without a null check.
            ApprovalProcesses = new System.Collections.Generic.List<ApprovalProcessSearchDTO>();
        }
    }
}
