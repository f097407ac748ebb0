using System.IO;

namespace PrivaVia.Product.F2.Common.SecurityGroups
{
    /// <summary>
    /// Args to ImportSecurityGroupsFromFile SDK function.
    /// </summary>
    public class ImportSecurityGroupsFromFileArgs
    {
        /// <summary>
        /// Chooses which existing groups the import may deactivate: none, or those with a
        /// synchronization key.
        /// </summary>
        public enum DeactivateSecurityGroupsAction
        {
            None,
            GroupsWithSyncKey
        }
        /// <summary>
        /// The file to import.
        /// </summary>
        public string File { get; set; }

        /// <summary>
        /// True if the import should only simulate the import without persisting anything to the db.
        /// </summary>
        public bool DryRun { get; set; }

        /// <summary>
        /// True if the import should writes output to the standard output.
        /// </summary>
        public bool PrintSummaryToStdOut { get; set; }

        /// <summary>
        /// Whether to deactivate existing security groups.
        /// </summary>
        public DeactivateSecurityGroupsAction DeactivateGroups { get; set; }

        /// <summary>
        /// Whether the importing should be done in a transaction.
        /// </summary>
        public bool RunInTransaction { get; set; }

        /// <summary>
        /// By default the import persists, runs in one transaction, prints a summary and
        /// deactivates nothing.
        /// </summary>
        public ImportSecurityGroupsFromFileArgs( string file, 
            bool dryRun = false, 
            bool runInTransaction = true,
            bool printSummaryToStdOut = true,
            DeactivateSecurityGroupsAction deactivateGroups = DeactivateSecurityGroupsAction.None )
        {
            File = file;
            DryRun = dryRun;
            RunInTransaction = runInTransaction;
            PrintSummaryToStdOut = printSummaryToStdOut;
            DeactivateGroups = deactivateGroups;
        }

        /// <summary>
        /// Leaves every flag false and DeactivateGroups at None, unlike the defaults of the other
        /// constructor.
        /// </summary>
        public ImportSecurityGroupsFromFileArgs()
        {
        }
    }
}
