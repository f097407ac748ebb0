/*
 * Loads the audit history of one time registration from the archive log tables and maps each
 * result row to an ArchiveLogEntry. GetHistory builds a parameterised command through a new
 * DBHandler, runs it, and reads the first result table in the order the query returns it.
 * TimeRegistrationService.GetHistory performs the access check before calling here.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using PrivaVia.Database;
using PrivaVia.Product.F2.Common;

namespace PrivaVia.Cabinet.Server.Server.TimeTracker;

/// <summary>
/// Reads the archive log rows tied to one time registration, newest first.
/// </summary>
class TimeRegistrationLogReader
{
    /// <summary>
    /// Returns an empty list when no log rows match the id. No ownership or access check is made
    /// here.
    /// </summary>
    public List<ArchiveLogEntry> GetHistory(long timeregistrationId)
    {
        // The inner joins drop events whose node or employee row is missing. The left joins keep
        // events that have no log-on user or no details. An event with three detail rows yields
        // three entries with the same Id, each with its own Attributename, From and To. NodeTitle
        // is null when the node has no EsdhCaseBase row.
        const string commandText = @"
         SELECT Archivelog.Id,
                Eventtime, 
                Employees.Name Username,
                LogOnUser.Name LogOnUserName,
                ExternalActor,
                Operationtype,
                Node.Name NodeName,
                (SELECT Title FROM EsdhCaseBase WHERE NodeId = ArchiveLog.NodeId) NodeTitle,
                Description,
                Objecttype,
                Attributename,
                [From],
                [To]
           FROM Archivelog 
           JOIN Node on Archivelog.NodeId = Node.Id
           JOIN Employees on Employees.StaffId = Archivelog.StaffId
           LEFT OUTER JOIN Employees LogOnUser on LogOnUser.StaffId = LogOnUserStaffId
           LEFT OUTER JOIN ArchiveLogDetails on ArchiveLogDetails.ArchiveLogId = Archivelog.Id
          WHERE TimeRegistrationId = @timeRegistrationId
          ORDER BY Eventtime DESC";

        var handler = new DBHandler();
        SqlCommand command = handler.BuildCommand(commandText);
        // The id is bound as a parameter, not inserted into the SQL text.
        command.Parameters.AddWithValue("@timeRegistrationId", timeregistrationId);
        command.Parameters.AddWithValue("@created", ArchiveLogEntry.ArchiveLogOperationTypes.TimeRegistrationCreated);
        command.Parameters.AddWithValue("@edited", ArchiveLogEntry.ArchiveLogOperationTypes.TimeRegistrationEdited);

        var returnList = new List<ArchiveLogEntry>();

        // Each result row becomes one entry. The nulls fill constructor slots this query does not
        // select.
        foreach (DataRow row in handler.SqlQuery(command).Tables[0].Rows)
        {
            // From and To are read by their plain column names. The brackets in the SQL are only
            // needed there because these are keywords.
            var entry = new ArchiveLogEntry(
                        row.Get<long>("Id"),
                        row.Get<DateTime>("Eventtime"),
                        row.GetString("Username"),
                        row.GetString("LogOnUserName"),
                        row.GetString("ExternalActor"),
                        row.Get<ArchiveLogEntry.ArchiveLogOperationTypes>("Operationtype"),
                        null,
                        row.GetString("NodeName"),
                        row.GetString("NodeTitle"),
                        null,
                        null,
                        null,
                        row.GetString("Description"),
                        row.GetString("Objecttype"),
                        row.GetString("Attributename"),
                        row.GetString("From"),
                        row.GetString("To"), null, null, null);
            returnList.Add(entry);
        }

        return returnList;
    }
}
