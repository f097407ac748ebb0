/*
 * Reads and writes a meeting's agenda, stored as a MeetingComponent row whose ComponentType is
 * Agenda, through a generic handler, and passes agenda-item work to AgendaItemHandler. Lookups by
 * meeting id use only the first matching row. Deleting removes the items first and then the
 * component. Adding an item numbers it from the agenda's already loaded item list, so the agenda
 * should come from GetAgendaForMeeting with items fetched.
 */
using System.Linq;
using PrivaVia.Castle;
using PrivaVia.Database;
using PrivaVia.Database.Generic;
using PrivaVia.Cabinet.Server;
using PrivaVia.Cabinet.Server.LoggingProvider;
using PrivaVia.Cabinet.Server.Server.Dossier;
using PrivaVia.Product.F2.Common;
using log4net;
using PrivaVia.Product.F2.Common.MeetingOrganizer;
using System.Data.SqlClient;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Utility;

namespace PrivaVia.Cabinet.Server.Server.MeetingOrganizer
{
	public class AgendaHandler : NotificationReceiver
	{
		private static readonly ILog logger = LogManager.GetLogger(typeof(AgendaHandler));

		public ICurrentUserService CurrentUserService => ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>();
		private ICurrentUserInformation CurrentUserInformation => CurrentUserService.Context;
		private EsdhUserInfo CurrentUserInfo => CurrentUserInformation.CurrentUserInfo;
		private static LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;

		GenericHandler<MeetingComponent> _meetingComponentHandler;
		AgendaItemHandler _agendaItemHandler;

		public AgendaHandler()
		{
			_agendaItemHandler = new AgendaItemHandler();
			string relationName = GenericHandler<MeetingComponent>.GetRelationName( typeof( MeetingComponent ) );
			// The logging provider is keyed by the MeetingComponent relation name and by the
			// current user, which is resolved from the container when the handler is built.
			_meetingComponentHandler = new GenericHandler<MeetingComponent>( this , LoggingProviderFactory.Construct( relationName , CurrentUserInfo ) );
		}

		public Agenda Get( long id )
		{
			Agenda agenda = new Agenda(_meetingComponentHandler.Read( "Id = @param1" , id ).FirstOrDefault());
			return agenda;
		}

		public void Delete(long meetingId, long newMeetingDossierBucket)
		{
			MeetingComponent meetingComponent = _meetingComponentHandler.Read( "Meeting_Id = @param1 AND ComponentType=@param2" , meetingId, MeetingComponentType.Agenda ).FirstOrDefault();
			if ( meetingComponent == null ) return;
			// Items go first so none is left holding the id of a component that no longer exists.
			_agendaItemHandler.DeleteAllAgendaItems( meetingComponent.Id, newMeetingDossierBucket );
			_meetingComponentHandler.Delete( meetingComponent );
		}

		public Agenda Create( Agenda agenda )
		{
			// The generated key comes back as an object and is written onto the passed agenda,
			// which is then returned.
			long id = (long) _meetingComponentHandler.Create( agenda );
			agenda.Id = id;
			return agenda;
		}

		public void Update( Agenda agenda )
		{
			_meetingComponentHandler.Update( agenda );
		}

		public void UpdateCommentForAdHocMeeting( long meetingId, string comment )
		{
			MeetingComponent agenda = _meetingComponentHandler.Read( "Meeting_Id = @param1 AND ComponentType=@param2" , meetingId, MeetingComponentType.Agenda ).FirstOrDefault();
			agenda.Comment = comment;
			_meetingComponentHandler.Update( agenda );
		}

		public Agenda GetAgendaForMeeting(long meetingId, bool dontGetAgendaItems = false)
		{
			MeetingComponent meetingComponent = _meetingComponentHandler.Read( "Meeting_Id = @param1 AND ComponentType=@param2" , meetingId, MeetingComponentType.Agenda ).FirstOrDefault();
			if ( meetingComponent == null ) return null;
			Agenda agenda = new Agenda(meetingComponent);
			if (!dontGetAgendaItems) agenda.AgendaItems = _agendaItemHandler.GetAgendaItemsForAgenda( agenda.Id );
			return agenda;
		}

		public void AddAgendaItemToAgenda( AgendaItem item, Agenda agenda )
		{
			// Numbering is one past the loaded count, e.g. an agenda holding 3 items gives the new
			// item number 4.
			item.Number = agenda.AgendaItems.Count+1;
			item.AgendaId = agenda.Id;
			_agendaItemHandler.Update( item );
		}

		public string GetTemplateDirectoryFor( MeetingComponent meetingComponent )
		{
			// The subquery walks from the component's meeting to its forum, whose
			// TemplateDirectory is returned.
			string sql = "SELECT TemplateDirectory FROM Meetingforum WHERE id = (SELECT MeetingForum_Id FROM Meeting WHERE Id = @meetingId)";
			DBHandler db = new DBHandler();
			SqlCommand cmd = db.BuildCommand( sql ); 
			cmd.Parameters.AddWithValue( "@meetingId" , meetingComponent.MeetingId ); 
			return (string) db.ExecuteScalar( cmd );
		}
	}
}
