using System.Collections.Generic;
using System.Linq;
using PrivaVia.CPR;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Product.F2.Common.Party;
using PrivaVia.Utility;

namespace PrivaVia.Cabinet.Server.Server.Party
{
	public partial class PartyRelationsService
	{
		private EsdhUserInfo CurrentUser { get; set; }
		private PartyRelationHandler RelationHandler { get; set; }

		public PartyRelationsService()
		{
			CurrentUser = Castle.ObjectContainer.Instance.Resolve<ICurrentUserService>().Context.CurrentUserInfo;
			RelationHandler = new PartyRelationHandler();
		}

		public void CreatePartyRelation(CreatePartyRelationArgs args)
		{
			// The hyphen is removed so the stored number matches Create's duplicate check and
			// later lookups by stripped number.
			var relation = new PartyRelation(args.FromDocId, args.ToDocId, CPRUtility.StripCPRHyphen(args.ToPersonalNumber), args.Relation, args.DisplayTitle);
			RelationHandler.Save(relation);
		}

		public void UpdatePartyRelationsForPersonalNumber(UpdatePartyRelationsArgs args)
		{
			// Each relation waiting on this personal number is linked to the new DocId; its Id is
			// already set, so Save updates it in place.
			var relations = RelationHandler.GetUnmatchedFromToPersonalNumber(CPRUtility.StripCPRHyphen(args.PersonalNumber));
			foreach (var relation in relations)
			{
				relation.SetToDocId(args.DocId);
				RelationHandler.Save(relation);
			}
		}

		public void DeleteAllRelationsWithPartyType(int fromDocId, PartyRelationType partyRelationType)
		{
			RelationHandler.DeleteAllRelationsWithPartyType(fromDocId, partyRelationType);
		}

		public void DeleteRelation(int fromDocId, string toPersonalNumber, PartyRelationType partyRelationType)
		{
			RelationHandler.DeleteRelation(fromDocId, toPersonalNumber, partyRelationType);
		}

		public void DeleteAllRelationsWithFromDocId(int fromDocId)
		{
			RelationHandler.DeleteAllRelationsWithFromDocId(fromDocId);
		}

		public void DeleteAllRelationsWithToDocId(int toDocId)
		{
			RelationHandler.DeleteAllRelationsWithToDocId(toDocId);
		}

		public void DeleteToDocIdFromAllRelationsWithToDocId(int toDocId)
		{
			RelationHandler.DeleteToDocIdFromAllRelationsWithToDocId(toDocId);
		}

		public void DeleteSelfRelations(int toDocId)
		{
			RelationHandler.DeleteSelfRelations(toDocId);
		}

		public void ChangePNRInRelations(string pnrOld, string pnrNew)
		{
			RelationHandler.ChangeToPersonalNumber(pnrOld, pnrNew);
		}

		private bool IsParentOrChild(PartyRelation relation)
		{
			// Only FATHER, MOTHER and CHILD count here; SPOUSE and the other relation types are
			// never removed by the age filter.
			return relation.Relation == PartyRelationType.FATHER || relation.Relation == PartyRelationType.MOTHER || relation.Relation == PartyRelationType.CHILD;
		}

		private bool IsChildOverLegalAge(PartyRelation relation)
		{
			// Age comes from the related person's own number.
			return relation.Relation == PartyRelationType.CHILD
			       && CPRUtility.GetAge(relation.ToPersonalNumber) >= PartyAppSettings.CPRLegalAgeRelationFilter;
		}

		private bool IsParentOfChildOverLegalAge(PartyRelation relation, string childPnr)
		{
			// Age comes from childPnr, the root party's number, not from the relation's target.
			return (relation.Relation == PartyRelationType.FATHER || relation.Relation == PartyRelationType.MOTHER || relation.Relation == PartyRelationType.SPOUSE)
			       && CPRUtility.GetAge(childPnr) >= PartyAppSettings.CPRLegalAgeRelationFilter;
		}

		private bool IsParentOfOrChildOverLegalAge(PartyRelation relation, string childPnr)
		{
			return IsChildOverLegalAge(relation) || IsParentOfChildOverLegalAge(relation, childPnr);
		}

		/// <summary>
		/// With the filter set to 18: a root aged 40 with a MOTHER relation loses it, because the
		/// root is of age; a root aged 12 keeps it; a root aged 40 keeps a CHILD relation to a
		/// 12-year-old and loses one to a 20-year-old.
		/// </summary>
		private bool ToBeRemoved(PartyRelation relation, string childPnr)
		{
			if (!IsParentOrChild(relation)) return false;
			if (!IsParentOfOrChildOverLegalAge(relation, childPnr)) return false;
			return true;
		}

		public List<PartyRelation> GetRelations(GetPartyRelationsArgs args)
		{
			// Returns the stored relations without the age filter or tree building.
			return RelationHandler.GetFromDocId(args.DocId);
		}

		public PartyRelationsDTO GetPartyWithRelations(GetPartyRelationsArgs args)
		{
			var rootParty = new PartyRelationsDTO();
			// An unknown party yields null before anything is logged or read.
			var party = EsdhPartyHandler.GetPartyFromPartyRegistry(args.DocId, null, CurrentUser);
			if (party == null) return null;

			rootParty.PartyInfo = party;
			rootParty.IsRootRelation = true;

			List<PartyRelation> relations = RelationHandler.GetFromDocId(args.DocId);
			// The log entry is written on every call, including each recursive one, so one tree
			// view logs once per expanded party.
			new PartyEventLogHandler().CreateLogEntry(null, args.DocId, PartyEventLogHandler.PartyEventType.ShowFamilyRelations, "", party.CVRCPR);

			string referencePn = party.CVRCPR;

			// A setting of -1 or lower turns the age filter off.
			if (party != null)
				if (PartyAppSettings.CPRLegalAgeRelationFilter > -1)
				{
					// Only one level from child under legal age is allowed to be shown. Hide all other and third level relations. 
					relations.RemoveAll(rel => ToBeRemoved(rel, referencePn));
				}

			// Build tree
			var visitedList = args.VisitedDocIds;
			// VisitedDocIds must be non-null; the same list object is passed into every recursive
			// call, and the root is added first so that links back to it are not expanded again.
			visitedList.Add(args.DocId);
			var relationsResult = new List<PartyRelationsDTO>();

			// A setting of 0 shows no relations and -1 shows all levels; otherwise the first call
			// with plain args always expands. With a setting of 2, the root expands to level-1
			// parties, those expand to level-2 parties, and level-2 parties get an empty relation
			// list because 2 < 2 fails.
			if (PartyAppSettings.RelationLevelsToShow != 0 && (PartyAppSettings.RelationLevelsToShow == -1 || !(args is GetPartyRelationsServerArgs) || ((GetPartyRelationsServerArgs) args).RelationLevelVisited < PartyAppSettings.RelationLevelsToShow))
				foreach (var relation in relations)
				{
					PartyRelationsDTO partyRelation = null;
					if (relation.ToDocId != null)
						if (!visitedList.Contains(relation.ToDocId.Value))
						{
							// The target is marked before recursing, so a cycle A to B to A shows
							// A under B as a second occurrence instead of looping.
							visitedList.Add(relation.ToDocId.Value);
							int currentLevel = args is GetPartyRelationsServerArgs ? ((GetPartyRelationsServerArgs) args).RelationLevelVisited : 0;
							// The recursive call returns null when the registry lacks the party,
							// and the relation is then dropped below.
							partyRelation = GetPartyWithRelations(new GetPartyRelationsServerArgs() {DocId = relation.ToDocId.Value, VisitedDocIds = visitedList, RelationLevelVisited = currentLevel + 1});
						}
						else
						{
							// An already-visited target becomes a leaf flagged IsSecondOccurence
							// that holds only its party info and has no relations; it is dropped
							// if the registry returns nothing.
							partyRelation = new PartyRelationsDTO
							{
								IsSecondOccurence = true
							};
							if (relation.ToDocId != null)
								partyRelation.PartyInfo = EsdhPartyHandler.GetPartyFromPartyRegistry(relation.ToDocId.Value, null, CurrentUser, true);
							if (partyRelation.PartyInfo == null)
								partyRelation = null;
						}
					else
						partyRelation = new PartyRelationsDTO();

					if (partyRelation != null)
					{
						partyRelation.CPR = relation.ToPersonalNumber;
						partyRelation.RelationType = relation.Relation;
						partyRelation.DisplayTitle = relation.DisplayTitle;
						partyRelation.IsRootRelation = false;
						relationsResult.Add(partyRelation);
					}
				}

			rootParty.Relations = relationsResult;
			return rootParty;
		}
	}
}
