using System.Data.SqlClient;
using PrivaVia.Database;

namespace PrivaVia.Cabinet.Server.Server.F2Manager
{
    /// <summary>
    /// Meeting look-ups that the dossier handling asks before it changes a dossier's documents.
    /// </summary>
    public static class F2ManagerMeetingService
    {
        /// <summary>
        /// True when the document (or a meeting copy of it) is selected on a meeting dossier of an
        /// agenda item whose meeting is not completed yet.
        /// </summary>
        public static bool DocumentRelatedToNonFinalizedMeeting(long documentNodeId)
        {
            const string sql = @"select count(*) from MeetingDossierDocument
                      join MeetingDossier on MeetingDossier.Id = MeetingDossierDocument.MeetingDossier_Id
                      join AgendaItem on AgendaItem.MeetingDossiersBucket_Id = MeetingDossier.MeetingDossiersBucket_Id
                      join MeetingComponent on MeetingComponent.Id = AgendaItem.Agenda_Id
                      join Meeting on Meeting.Id = MeetingComponent.Meeting_Id
                      where (MeetingDossierDocument.Document_NodeId = @documentNodeId or MeetingDossierDocument.OriginalDocumentNodeId = @documentNodeId)
                        and Meeting.Completed = 0";
            DBHandler handler = new DBHandler();
            SqlCommand cmd = handler.BuildCommand(sql);
            cmd.Parameters.AddWithValue("@documentNodeId", documentNodeId);
            return (int)handler.ExecuteScalar(cmd) > 0;
        }
    }
}
