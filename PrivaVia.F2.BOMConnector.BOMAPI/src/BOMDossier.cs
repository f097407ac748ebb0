/*
 * Keeps one persisted BOM dossier row per node, holding its current status and a text history.
 * Each create or update sets LastUpdated first and then appends timestamped lines to History, so
 * every entry carries that operation's time.
 */
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common.BOM;
using CuttingEdge.Conditions;
using System;

namespace PrivaVia.F2.BOMConnector.BOMAPI
{
    [Relation("BOMDossier")]
    public class BOMDossier
    {
        #region Properties

        [Mapping(Field.PrimaryKey, PrimaryKeyAutoIncrement = false)]
        public long NodeId { get; protected set; }
        public DossierBOMStatus Status { get; protected set; }
        public DateTime LastUpdated { get; protected set; }
        public Guid ResponseId { get; protected set; }
        public string History { get; protected set; }
        #endregion

        #region Constructors

        public BOMDossier() { }  // Constructor to allow db serialization

        public BOMDossier(long nodeId, DossierBOMStatus status, string logEntry = null)
        {
            Condition.Requires(nodeId, "nodeId").IsGreaterThan(0);

            NodeId = nodeId;
            Status = status;
            LastUpdated = DateTime.Now;
            // ResponseId is generated once here; Update never replaces it.
            ResponseId = Guid.NewGuid();
            AddLogEntry(logEntry ?? "Oprettet");
        }
        #endregion        
        #region Api

        /// <summary>
        /// Repeating the current status with no logEntry adds no history line and only advances
        /// LastUpdated. A status change that comes with a logEntry adds two lines, the status line
        /// first.
        /// </summary>
        public void Update(DossierBOMStatus status, string logEntry = null)
        {
            var statusChanged = Status != status;
            Status = status;
            LastUpdated = DateTime.Now;

            // Je vil gerne have en logentry hver gang en dossiersvar sendes - også dem der ikke ændrer status
            if (statusChanged )
            {
                AddLogEntry("Skiftede status til {0}", status);
            }
            if (logEntry != null)
            {
                AddLogEntry(logEntry);
            }

        }

        #endregion

        #region Helpers
        private void AddLogEntry(string logEntry, params object[] args)
        {
            // Each line is the LastUpdated time as yyyy-MM-dd H:mm:ss, a space, the formatted
            // message and a newline. Appending to a null History yields just the new line.
            History += (string.Format("{0:yyyy-MM-dd H:mm:ss} {1}\n", LastUpdated, string.Format(logEntry, args)));
        }
        #endregion
    }
}
