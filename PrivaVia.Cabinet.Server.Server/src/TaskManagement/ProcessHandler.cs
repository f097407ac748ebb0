/*
 * Stores processes and reads them back for one guide through a generic handler. Save ensures the
 * item has a key before its row is created. Reads come back in the TreeLeft order that
 * CalculateTreeValues assigns.
 */
using System.Collections.Generic;
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement
{
    public class ProcessHandler
    {
        #region Protected
        protected GenericHandler<Process> Handler { get; set; }

        protected static readonly log4net.ILog logger = log4net.LogManager.GetLogger(typeof(ProcessHandler));
        #endregion Protected

        #region Constructors
        public ProcessHandler()
        {
            Handler = new GenericHandler<Process>();
        }
        #endregion Constructors

        #region Save/Create
        public long Save(Process process)
        {
            // The key must exist before Create, because the row is written with it.
            process.EnforceItemKey();
            return (long)Handler.Create(process);
        }
        #endregion Save/Create
        public List<Process> GetProcessesForTaskGuide(long guideId)
        {
            // The guide id is passed as a query parameter, and the rows are ordered by TreeLeft.
            List<Process> processes = Handler.Read("TaskGuide_Id = @guideId", new { guideId }, -1, "TreeLeft");
            return processes;
        }
    }
}
