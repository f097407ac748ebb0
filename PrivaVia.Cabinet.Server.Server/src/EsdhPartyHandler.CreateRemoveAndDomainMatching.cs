/*
 * Manages the parties attached to dossier and case nodes. It expands distribution-list parties
 * into individual receivers, creates, updates and deactivates node parties, compares party lists,
 * and sets or clears read flags. It also performs email-domain matching, which links a sender or
 * receiver party to the active organization that owns its email domain. Many public methods do
 * their inner calls with UpdateDossierNodeAccessHandledByMe. They call
 * AccessHandler.UpdateDossierNodeAccess themselves only when the caller passes
 * UpdateDossierNodeAccess, so a caller can batch several edits and recompute node access once.
 */
#region

using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using PrivaVia.Product.F2.Common;
using PrivaVia.Cabinet.Server.Server.DistributionList;
using PrivaVia.Cabinet.Server.Server.F2;
using PrivaVia.Cabinet.Server.Server.Party;
using PrivaVia.Castle;
using PrivaVia.Cabinet.Server.Server.Dossier.DomainEvents;
using PrivaVia.Cabinet.Server.Server.Dossier;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.StringUtility;
using PrivaVia.Utility;
using PrivaVia.Database;
using System.Text.RegularExpressions;

#endregion

namespace PrivaVia.Cabinet.Server.Server
{
	public static partial class EsdhPartyHandler
	{
		/// <summary>
		/// Reads the node's parties of the given type whose organization type is a contact group,
		/// expands each one into its members, and creates a node party per member. It returns the
		/// number of distribution-list parties found, not the number of members created. Example:
		/// two lists with 3 and 2 members that share one member create 4 node parties and return 2.
		/// </summary>
		public static int CreateReceiversForDistributionLists(F2Dossier dossier, PartyType ReceiverPartyType, UpdateDossierNodeAccesAction updateDossierNodeAccesAction,
		                                                      bool skipCurrentUser, EsdhUserInfo userInfo)
		{
			var qParams = new Dictionary<string, object>();
			qParams[ "@partyType" ] = ReceiverPartyType;
			List<EsdhParty> nodePartiesList = GetNodeParties( dossier.NodeId, true,
				"nodeParty.partyType = @partyType and organizationType.isContactgroup=1", qParams, userInfo );

			// The current user's own party is looked up only so its DocId can be compared when
			// skipCurrentUser is set. This requires userInfo.OrganizationId to have a value.
			var currentUserParty = GetUserAsEsdhParty( userInfo.OrganizationId.Value, UserHandler.GetUserId( userInfo ), userInfo );

			// Deduplicates across every list in this call, keyed by DocId. Because the key is
			// nullable, a second member with a null DocId is skipped, since null is already in the
			// set.
			var alreadyAddedParties = new HashSet<int?>();
			foreach ( var distributionListParty in nodePartiesList )
			{
				var distributionListService = new DistributionListService();
				var parties = distributionListService.ExpandDistributionList(distributionListParty.DocId.Value);
				foreach ( var party in parties )
				{
					if ( party != null && !alreadyAddedParties.Contains( party.DocId ) && !( skipCurrentUser && party.DocId == currentUserParty.DocId ) )
					{
						party.NodeId = dossier.NodeId;
						party.Type = ReceiverPartyType;
						// Only internal members get read access here; external members keep
						// whatever ReadAccessToNode they came with. Write access is always
						// cleared.
						if ( !party.IsExternal )
							party.ReadAccessToNode = true;
						party.WriteAccessToNode = false;
						party.AddedToInboxDate = DateTime.Now;
						// Records which distribution list produced this member.
						party.FromDistributionListId = distributionListParty.DocId.Value;
						// Access recomputation is deferred, so adding many members does not
						// trigger one recomputation per member.
						CreateNodeParty( dossier, party, userInfo,
						                UpdateDossierNodeAccesAction.UpdateDossierNodeAccessHandledByMe, CreateDossierLocations: true );
						alreadyAddedParties.Add( party.DocId );
					}
				}

				// This sits inside the outer loop, so a requested access update runs once per
				// distribution list. It does not run at all when the node has no lists.
				if ( updateDossierNodeAccesAction == UpdateDossierNodeAccesAction.UpdateDossierNodeAccess )
					AccessHandler.UpdateDossierNodeAccess( dossier.NodeId );
			}

			return nodePartiesList.Count;
		}

		/// <summary>
		/// Processes the Receiver, CopyTo and CompletionCopyRecipient types in that order,
		/// deferring access updates in each pass. It then recomputes access at most once. The
		/// result is the total number of distribution lists across the three types.
		/// </summary>
		public static int CreateReceiversForDistributionLists(F2Dossier dossier, UpdateDossierNodeAccesAction updateDossierNodeAccesAction,
		                                                       bool skipCurrentUser, EsdhUserInfo userInfo)
		{
			int count = 0;
			count += CreateReceiversForDistributionLists( dossier, PartyType.Receiver,
			                                             UpdateDossierNodeAccesAction.UpdateDossierNodeAccessHandledByMe, skipCurrentUser, userInfo );
			count += CreateReceiversForDistributionLists( dossier, PartyType.CopyTo,
			                                             UpdateDossierNodeAccesAction.UpdateDossierNodeAccessHandledByMe, skipCurrentUser, userInfo );
			count += CreateReceiversForDistributionLists( dossier, PartyType.CompletionCopyRecipient,
			                                             UpdateDossierNodeAccesAction.UpdateDossierNodeAccessHandledByMe, skipCurrentUser, userInfo );
			if ( updateDossierNodeAccesAction == UpdateDossierNodeAccesAction.UpdateDossierNodeAccess )
				AccessHandler.UpdateDossierNodeAccess( dossier.NodeId );

			return count;
		}

		/// <summary>
		/// Parties that already have an Id are updated, parties without one are created, and
		/// unknownparties are deactivated. Only the newly created parties are returned. A missing
		/// dossier returns null rather than an empty list, so callers must tell the two apart.
		/// </summary>
		public static List<EsdhParty> CreateAdditionalNodePartiesAndRemoveUnknown(long dossierNodeId, List<EsdhParty> parties, List<EsdhParty> unknownparties, UpdateDossierNodeAccesAction updateDossierNodeAccessAction)
		{
			// The acting user comes from the container's current-user context, not from a
			// parameter.
			var userInfo = ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>().Context.CurrentUserInfo;
			var addedList = new List<EsdhParty>();
			var dossier = new F2DossierHandler().Read( dossierNodeId );
			if ( dossier == null )
				return null;

			if ( parties != null )
			{
				foreach ( EsdhParty party in parties )
				{
					if ( party.Id.HasValue )
					{
						InternalUpdateNodeParty( dossier, party, userInfo );
					}
					else
					{
						party.NodeId = dossier.NodeId;
						party.AddedToInboxDate = DateTime.Now;
						var newParty = CreateNodeParty( dossier, party, userInfo, UpdateDossierNodeAccesAction.UpdateDossierNodeAccessHandledByMe, CreateDossierLocations: true );
						addedList.Add( newParty );
					}
				}
			}
			if ( unknownparties != null )
			{
				foreach ( EsdhParty party in unknownparties )
					DeactivateDossierNodeParty( dossier, party, UpdateDossierNodeAccesAction.UpdateDossierNodeAccessHandledByMe, userInfo );
			}
			if ( updateDossierNodeAccessAction == UpdateDossierNodeAccesAction.UpdateDossierNodeAccess )
				AccessHandler.UpdateDossierNodeAccess( dossier.NodeId );
			return addedList;
		}

		/// <summary>
		/// Clears all three access flags on the caller's object before saving, so the passed party
		/// is changed as well. An existing party is updated without an access check; a new one is
		/// created as a case party on nodeId. The stored Id is returned.
		/// </summary>
		public static long? CreateOrUpdateNodePartyNoAccess(long nodeId, EsdhParty party, EsdhUserInfo userInfo)
		{
			party.WriteAccessToNode = false;
			party.ReadAccessToNode = false;
			party.DocumentWriteAccess = false;

			long? id = null;
			if ( party.Id.HasValue )
			{
				UpdateNodePartyWithoutAccessCheck( nodeId, party, userInfo );
				id = party.Id;
			}
			else
			{
				party.NodeId = nodeId;
				id = CreateCaseParty( nodeId, party, userInfo ).Id;
			}

			return id;
		}

		/// <summary>
		/// Returns null for a missing dossier. An existing party is updated through
		/// InternalUpdateNodeParty. A new one is created through the overload that returns the
		/// party, with access recomputation deferred until the end of this method.
		/// </summary>
		public static long? CreateNodeParty(F2Dossier dossier, EsdhParty party,
		                                     UpdateDossierNodeAccesAction updateDossierNodeAccessAction,
		                                     EsdhUserInfo userInfo,
		                                      bool createDossierLocations = true)
		{
			long? id = null;

			if ( dossier == null )
				return null;

			if ( party.Id.HasValue )
			{
				InternalUpdateNodeParty( dossier, party, userInfo, true, true );
				id = party.Id;
			}
			else
			{
				party.NodeId = dossier.NodeId;
				// AddedToInboxDate is stamped only when dossier locations are created, so a party
				// created without locations keeps the date it came with.
				if ( createDossierLocations )
					party.AddedToInboxDate = DateTime.Now;

				// This is the other CreateNodeParty overload, which takes userInfo before the
				// action and returns the created EsdhParty.
				EsdhParty newParty = CreateNodeParty( dossier, party, userInfo, UpdateDossierNodeAccesAction.UpdateDossierNodeAccessHandledByMe, createDossierLocations );
				id = newParty.Id;
			}

			if ( updateDossierNodeAccessAction == UpdateDossierNodeAccesAction.UpdateDossierNodeAccess )
				AccessHandler.UpdateDossierNodeAccess( dossier.NodeId );

			return id;
		}

		/// <summary>
		///   remove a party from a case
		/// </summary>
		public static void RemoveCaseParty(EsdhParty party, EsdhUserInfo userInfo)
		{
			// Delegates entirely to DeactivateCaseNodeParty.
			DeactivateCaseNodeParty( party, userInfo );
		}

		/// <summary>
		///   remove a party from a dossier
		/// </summary>
		public static void RemoveNodeParty(F2Dossier dossier, EsdhParty party,
		                                    UpdateDossierNodeAccesAction updateDossierNodeAccessAction,
		                                    EsdhUserInfo userInfo)
		{
			// A null dossier is ignored silently, with no deactivation and no access update.
			if ( dossier == null )
				return;

			DeactivateDossierNodeParty( dossier, party, UpdateDossierNodeAccesAction.UpdateDossierNodeAccessHandledByMe, userInfo );
			if ( updateDossierNodeAccessAction == UpdateDossierNodeAccesAction.UpdateDossierNodeAccess )
				AccessHandler.UpdateDossierNodeAccess( dossier.NodeId );
		}

		/// <summary>
		/// Treats null as false, so null compared with false gives true, while null compared with
		/// true gives false.
		/// </summary>
		private static bool NullableBooleanEquals(bool? b1, bool? b2)
		{
			return b1.GetValueOrDefault() == b2.GetValueOrDefault();
		}

		/// <summary>
		/// Field-by-field equality used by ComparePartyLists. Write and document-write access are
		/// compared only when writeAccessToDossierAllowed is set. Every other listed field must be
		/// equal under ==, which compares string fields by value and case-sensitively.
		/// ReadAccessToNode is not among the compared fields.
		/// </summary>
		private static bool EsdhPartyEquals(EsdhParty party1, EsdhParty party2, bool writeAccessToDossierAllowed )
		{
			if ( writeAccessToDossierAllowed && ( party1.WriteAccessToNode != party2.WriteAccessToNode || party1.DocumentWriteAccess != party2.DocumentWriteAccess ) )
				return false;
			if ( party1.Name == party2.Name )
				if ( party1.Id == party2.Id )
					if ( party1.MembershipId == party2.MembershipId )
						if ( party1.EmailDomainMatching == party2.EmailDomainMatching )
							if ( party1.CVRCPR == party2.CVRCPR )
								if ( party1.CVR_P == party2.CVR_P )
									if ( party1.DocReplacedByDocId == party2.DocReplacedByDocId )
										if ( party1.DocSearchId == party2.DocSearchId )
											if ( party1.AccessRestrictedToUnitId == party2.AccessRestrictedToUnitId )
												if ( party1.Initials == party2.Initials )
													if ( party1.EMail == party2.EMail )
														if ( party1.MailServerAddress == party2.MailServerAddress )
															if ( party1.CheckMailBox == party2.CheckMailBox )
																if ( party1.AlwaysUseMailBox == party2.AlwaysUseMailBox )
																	if ( party1.JobTitle == party2.JobTitle )
																		if ( party1.DossierPartyTypeId == party2.DossierPartyTypeId )
																			if ( party1.Address1 == party2.Address1 )
																				if ( party1.Address2 == party2.Address2 )
																					if ( party1.PostalCode == party2.PostalCode )
																						if ( party1.City == party2.City )
																							if ( party1.CountryCode == party2.CountryCode )
																								if ( party1.PostageGroup == party2.PostageGroup )
																									if ( party1.ContactPerson == party2.ContactPerson )
																										if ( party1.Phone == party2.Phone )
																											if ( party1.MobilePhone == party2.MobilePhone )
																												if ( party1.PrivatePhone == party2.PrivatePhone )
																													if ( party1.Local == party2.Local )
																														if ( party1.Telefax == party2.Telefax )
																															if ( party1.Status == party2.Status )
																																if ( party1.Deadline == party2.Deadline )
																																	if ( party1.DossierReadByUserOrg == party2.DossierReadByUserOrg )
																																		if ( party1.MatchesNodeParty == party2.MatchesNodeParty )
																																			if ( party1.SynchronizationKey == party2.SynchronizationKey )
																																				return party1.Web == party2.Web;
			return false;
		}

		/// <summary>
		/// Two null lists are equal, and exactly one null list is unequal. Otherwise the lists must
		/// have the same count and pair up one-to-one under EsdhPartyEquals, in any order. Each
		/// list1 item claims the first unclaimed equal item in list2.
		/// </summary>
		public static bool ComparePartyLists(List<EsdhParty> list1, List<EsdhParty> list2, bool writeAccessToDossierAllowed)
		{
			if ( list1 != null && list2 == null )
				return false;
			if ( list1 == null && list2 != null )
				return false;
			if ( list1 == null && list2 == null )
				return true;
			if ( list1.Count != list2.Count )
				return false;
			// claimedBy[j] holds the index in list1 that claimed list2[j]; -1 means not yet claimed.
			var claimedBy = new int[ list1.Count ];
			for ( int k = 0 ; k < list1.Count ; k++ )
				claimedBy[ k ] = -1;
			for ( int i = 0 ; i < list1.Count ; i++ )
			{
				EsdhParty partyI = list1[ i ];
				for ( int j = 0 ; j < list2.Count ; j++ )
				{
					EsdhParty partyJ = list2[ j ];
					// Greedy matching example: [A, B] against [B, A] pairs A with index 1 and B
					// with index 0, giving true. [A, A] against [A, B] leaves index 1 unclaimed,
					// giving false.
					if ( claimedBy[ j ] == -1 && EsdhPartyEquals( partyI, partyJ, writeAccessToDossierAllowed ) )
					{
						claimedBy[ j ] = i;
						break;
					}
				}
			}
			// With equal counts, one unclaimed list2 item is enough to prove the multisets differ.
			foreach ( int claimant in claimedBy )
				if ( claimant == -1 )
					return false;
			return true;
		}

		/// <summary>
		/// Writes only when the party exists and is not already read, with a null DossierRead
		/// counting as unread. A DossierModifiedDomainEvent is raised only on that change. The
		/// return value tells the caller whether anything changed.
		/// </summary>
		public static bool SetDossierRead(F2Dossier dossier, long nodePartyId,
		                                   EsdhUserInfo uinf)
		{
			EsdhParty nodeParty = GetNodeParty( nodePartyId, uinf );
			if ( nodeParty != null && !nodeParty.DossierRead.GetValueOrDefault() )
			{
				nodeParty.DossierRead = true;
				InternalUpdateNodeParty( dossier, nodeParty, uinf );
				PrivaVia.Utility.DomainEvents.Raise( new DossierModifiedDomainEvent( uinf, dossier.NodeId ) );
				return true;
			}

			return false;
		}

		public static void SetDossierRead(F2Dossier dossier, PartyType partyType, EsdhUserInfo uinf)
		{
			// Finds the node party for the given party type. Nothing happens unless one is found
			// and it has a stored Id.
			EsdhParty nodeParty = GetNodePartyHelper( dossier.NodeId, partyType, uinf );
			if ( nodeParty != null && nodeParty.Id.HasValue )
				SetDossierRead( dossier, nodeParty.Id.Value, uinf );
		}

		public static void ClearDossierRead(F2Dossier dossier, PartyType partyType, EsdhUserInfo uinf)
		{
			EsdhParty nodeParty = GetNodePartyHelper( dossier.NodeId, partyType, uinf );
			if ( nodeParty != null && nodeParty.Id.HasValue )
				ClearDossierRead( dossier, nodeParty.Id.Value, uinf );
		}


		/// <summary>
		/// Unlike SetDossierRead, this clears the flag and DossierReadDate whenever the party
		/// exists. It raises the domain event even if the party was already unread.
		/// </summary>
		public static void ClearDossierRead(F2Dossier dossier, long nodePartyId,
		                                     EsdhUserInfo uinf)
		{
			EsdhParty nodeParty = GetNodeParty( nodePartyId, uinf );
			if ( nodeParty != null )
			{
				nodeParty.DossierRead = false;
				nodeParty.DossierReadDate = null;
				InternalUpdateNodeParty( dossier, nodeParty, uinf );
				PrivaVia.Utility.DomainEvents.Raise( new DossierModifiedDomainEvent( uinf, dossier.NodeId ) );
			}
		}

		/// <summary>
		/// Takes a plain UserInfo and raises no domain event, unlike the per-user read flag
		/// methods.
		/// </summary>
		public static void SetDossierReadByUserOrg(F2Dossier dossier, long nodePartyId,
		                                            UserInfo uinf)
		{
			EsdhParty nodeParty = GetNodeParty( nodePartyId, uinf );
			if ( nodeParty != null )
			{
				nodeParty.DossierReadByUserOrg = true;
				InternalUpdateNodeParty( dossier, nodeParty, uinf );
			}
		}

		public static void ClearDossierReadByUserOrg(F2Dossier dossier, long nodePartyId,
		                                              UserInfo uinf)
		{
			EsdhParty nodeParty = GetNodeParty( nodePartyId, uinf );
			if ( nodeParty != null )
			{
				nodeParty.DossierReadByUserOrg = false;
				InternalUpdateNodeParty( dossier, nodeParty, uinf );
			}
		}

		/// <summary>
		/// Returns a list parallel to the input, with the same count and order. An entry is null
		/// where the party is already domain-matching, has an empty or invalid email, or has no
		/// active organization with that domain.
		/// </summary>
		public static List<EsdhParty> GetDomainMatches(List<EsdhParty> parties, EsdhUserInfo userinfo)
		{
			var retList = new List<EsdhParty>();

			var dbh = new DBHandler();
			foreach ( EsdhParty party in parties )
			{
				EsdhParty domainMatch = null;

				string localPart = null;
				if ( !party.EmailDomainMatching && !string.IsNullOrEmpty( party.EMail )
				     && StringUtility.Utility.IsValidEMail( party.EMail, ref localPart ) )
				{
					var atPos = party.EMail.IndexOf( '@' );
					var domain = party.EMail.Substring( atPos + 1 );
					string statement = @"
            SELECT TOP 1 organizationId
            FROM Organization org
            WHERE organizationEmailDomain = @param1 AND " + ActiveCondition( "org", null );
					// The single argument supplies @param1. The scalar organizationId is cast to
					// int, so the column must hold an int.
					var result = dbh.ExecuteScalar( statement, new object[] { domain } );
					if ( result != null )
						domainMatch = GetPartyFromPartyRegistry( (int)result, null, userinfo );
				}

				retList.Add( domainMatch );
			}

			return retList;
		}

		public static void PerformEmailDomainMatching(F2Dossier dossier, UpdateDossierNodeAccesAction updateDossierNodeAccesAction,
		                                              EsdhUserInfo userinfo)
		{
			// Clears earlier matches before rebuilding them. Ordering rows are deleted first, so
			// none is left pointing at a deleted party. The matched parties are then removed while
			// MatchesNodeParty still identifies them. Finally, the reset turns converted types
			// back to Sender or Receiver so the query below finds the originals again.
			var dbh = new DBHandler();
			// Vær sikker på at der ikke bliver ved med at være 2 enheder med samme funktion
			string statement = @"DELETE FROM NodePartyOrdering where NodeParty_Id in
        (
          select id 
          from NodeParty 
            join NodePartyOrdering 
              on NodeParty_Id=nodeparty.id 
                and nodeid=@nodeId 
                and NodeParty.Active=1 
                and exists (SELECT 1 FROM NodeParty Match WHERE Match.MatchesNodeParty = NodeParty_id))";
			var cmd = dbh.BuildCommand( statement );
			cmd.Parameters.AddWithValue( "@nodeId", dossier.NodeId );
			dbh.ExecuteNonQuery( cmd );

			// Removes the active parties on this node that another party points to through
			// MatchesNodeParty, which are the parties created by a previous match.
			statement = @"DELETE FROM NodeParty 
                            WHERE nodeId = @nodeId 
                              AND nodeParty.active = 1 
                              AND EXISTS (SELECT 1 FROM NodeParty Match WHERE Match.MatchesNodeParty = NodeParty.id)";
			cmd = dbh.BuildCommand( statement );
			cmd.Parameters.AddWithValue( "@nodeId", dossier.NodeId );
			dbh.ExecuteNonQuery( cmd );

			// Nulstil eksisterende matches (men partyType for sendere og modtagere, skal kunne skelnes fra deres pendants hvor matches permitteres ($fk_org_nodeParty_matchesNodeParty).)
			statement = @" UPDATE NodeParty SET MatchesNodeParty = NULL, 
                            PartyType = CASE WHEN PartyType = " + (int)PartyType.RecipientExternal + @" THEN " + (int)PartyType.Receiver + @"
                                             WHEN PartyType = " + (int)PartyType.ExternalOnly + @"   THEN " + (int)PartyType.Sender + @"
                                             ELSE PartyType END
                            WHERE nodeId = @nodeId
                              AND nodeParty.active = 1 ";
			cmd = dbh.BuildCommand( statement );
			cmd.Parameters.AddWithValue( "@nodeId", dossier.NodeId );
			dbh.ExecuteNonQuery( cmd );

			// Only Sender and Receiver parties are candidates, and this includes those just
			// reverted from ExternalOnly and RecipientExternal.
			var dict = new Dictionary<string, object>( 2 );
			dict[ "@sender" ] = PartyType.Sender;
			dict[ "@receiver" ] = PartyType.Receiver;
			List<EsdhParty> partiesOnDossier = GetNodeParties( dossier.NodeId, true, "nodeParty.PartyType IN (@sender, @receiver)",
				dict, userinfo );
			foreach ( EsdhParty party in partiesOnDossier )
			{
				string localPart = null;
				// Uses the same eligibility rule and domain extraction as GetDomainMatches.
				if ( !party.EmailDomainMatching && !string.IsNullOrEmpty( party.EMail )
				     && StringUtility.Utility.IsValidEMail( party.EMail, ref localPart ) )
				{
					var atPos = party.EMail.IndexOf( '@' );
					var domain = party.EMail.Substring( atPos + 1 );
					string sub = @"SELECT TOP 1 organizationId FROM Organization org WHERE organizationEmailDomain = @param1
                              AND " + ActiveCondition( "org", null );
					var result = dbh.ExecuteScalar( sub, new object[] { domain } );
					if ( result != null )
					{
						var matchParty = GetPartyFromPartyRegistry( (int)result, null, userinfo );
						if ( matchParty != null )
						{
							// The organization party takes over the original's role and sender and
							// receiver flags before the original's type is changed below.
							matchParty.Type = party.Type;
							matchParty.IsReceiver = party.IsReceiver;
							matchParty.IsSender = party.IsSender;
							if ( !matchParty.IsExternal )
								matchParty.ReadAccessToNode = true;
							// Party gøres til kun ekstern, hvis den matcher
							if ( party.Type == PartyType.Sender )
								party.Type = PartyType.ExternalOnly;
							else if ( party.Type == PartyType.Receiver )
								party.Type = PartyType.RecipientExternal;

							// matchParty.Type was copied before the conversion, so this test sees
							// the original Sender type. The update then saves the party as
							// ExternalOnly before the match is created.
							if ( matchParty.Type == PartyType.Sender )
								InternalUpdateNodeParty( dossier, party, userinfo ); // opdater for at være sikker på at dataoplysninger fra rekv-party ikke bliver ved med at overskrive afsender information
							// Receives the caller's access action, so a requested access update
							// may run once per created match.
							matchParty = CreateDossierParty( dossier, matchParty, updateDossierNodeAccesAction, userinfo );
							
							// Links the original to its organization party and saves it. This is
							// the link that the deletes at the start of the next run rely on.
							party.MatchesNodeParty = matchParty.Id;

							InternalUpdateNodeParty( dossier, party, userinfo );
						}
					}
				}
			}
		}

        /// <summary>
        /// Builds parties from the mail's sender and recipients, taking into account whether the
        /// dossier was imported from mail, then hands them to the list overload.
        /// </summary>
        public static void AddEmailPartiesAndPerformDomainMatching(F2Dossier dossier, SimpleEmail simpleEmail, string senderMail, string senderName,
            UpdateDossierNodeAccesAction updateDossierNodeAccesAction, EsdhUserInfo uinf)
        {
            List<EsdhParty> parties = GetEmailParties( simpleEmail, senderMail, senderName, dossier.IsImportedFromMail, uinf);
            AddEmailPartiesAndPerformDomainMaching( dossier, updateDossierNodeAccesAction, uinf, parties );
        }

        /// <summary>
        /// Each supplied party is added without read access. Matching then runs over every sender
        /// and receiver on the dossier, not only the new ones. An empty list skips creation and
        /// matching, but a requested access update still runs.
        /// </summary>
        public static void AddEmailPartiesAndPerformDomainMaching(F2Dossier dossier, UpdateDossierNodeAccesAction updateDossierNodeAccesAction,
            EsdhUserInfo uinf, List<EsdhParty> parties)
        {
            if ( parties.Count > 0 )
            {
                foreach ( var party in parties )
				{
					party.ReadAccessToNode = false;
					// Access recomputation is deferred here and during matching, so it happens at
					// most once, at the end.
					CreateDossierParty( dossier, party, UpdateDossierNodeAccesAction.UpdateDossierNodeAccessHandledByMe, uinf );
				}

				PerformEmailDomainMatching( dossier, UpdateDossierNodeAccesAction.UpdateDossierNodeAccessHandledByMe, uinf );
			}

			if ( updateDossierNodeAccesAction == UpdateDossierNodeAccesAction.UpdateDossierNodeAccess )
				AccessHandler.UpdateDossierNodeAccess( dossier.NodeId );
		}
	}
}
