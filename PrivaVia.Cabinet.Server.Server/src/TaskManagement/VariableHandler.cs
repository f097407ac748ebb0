/*
 * Writes a guide's variables one row per call and reads them back by guide id, optionally only
 * those without a record type.
 */
using System.Collections.Generic;
using PrivaVia.Database.Generic;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement
{
    public class VariableHandler
    {
        protected GenericHandler<Variable> Handler { get; set; }

        public VariableHandler()
        {
            Handler = new GenericHandler<Variable>();
        }

        public void Create(IEnumerable<Variable> variables)
        {
            foreach (var variable in variables)
                Handler.Create(variable);
        }

        public List<Variable> GetFromTaskGuideId(long taskGuideId, bool onlyGlobal = false)
        {
            var sql = "TaskGuide_Id = @taskGuideId";
            // Without onlyGlobal, record-scoped variables come back alongside the global ones.
            if (onlyGlobal) sql += " AND RecordType IS NULL";
            return Handler.Read(sql, new { taskGuideId });
        }
    }
}
