/*
 * Stores, reads and removes PartyRelation rows through one GenericHandler, mostly with SQL filter
 * strings and named parameters. Save chooses between updating by Id and the private Create. Create
 * first looks for a matching relation from the same FromDocId so it can overwrite that row rather
 * than add a second one. The bulk edits, ChangeToPersonalNumber and
 * DeleteToDocIdFromAllRelationsWithToDocId, first read the matching rows and then update each one
 * in turn.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PrivaVia.CPR;
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Product.F2.Common.Party;
using log4net;

namespace PrivaVia.Cabinet.Server.Server.Party
{
	public class PartyRelationHandler
	{
		protected static readonly ILog logger = LogManager.GetLogger(typeof(PartyRelationHandler));

		public PartyRelationHandler()
		{
			// The user is taken from the container once, when the handler is built, so the
			// instance keeps whoever was current at that moment.
			CurrentUser = Castle.ObjectContainer.Instance.Resolve<ICurrentUserService>().Context.CurrentUserInfo;
			Handler = new GenericHandler<PartyRelation>();
		}

		protected EsdhUserInfo CurrentUser { get; set; }
		protected GenericHandler<PartyRelation> Handler { get; set; }

		// If relation already exists, replace the old one.
		private long Create(PartyRelation relation)
		{
			// A stored relation counts as the same one when it shares FromDocId and either has the
			// same ToPersonalNumber or, when the number is the all-zero literal in the query, has
			// the same DisplayTitle and Relation.
			List<PartyRelation> existingRelations = Handler.Read(
				"FromDocId = @fromDocId and (@toPersonalNumber <> '0000000000' and ToPersonalNumber = @toPersonalNumber or @toPersonalNumber = '0000000000' and DisplayTitle = @displayTitle and Relation = @relation)", new
				{
					fromDocId = relation.FromDocId,
					toPersonalNumber = relation.ToPersonalNumber,
					displayTitle = relation.DisplayTitle,
					relation = relation.Relation
				});

			// With no match, a new row is inserted and the key returned by the handler is
			// converted to long.
			if (existingRelations == null || existingRelations.Count == 0) return Convert.ToInt64(Handler.Create(relation));

			// Create never picks one of several matches; it throws instead, and nothing is
			// written.
			if (existingRelations.Count > 1) throw new ApplicationException("Several relations exists from the same party to a personal number");

			PartyRelation existingRelation = existingRelations.FirstOrDefault();

			if (existingRelation == null) return Convert.ToInt64(Handler.Create(relation));

			// Replace the old one
			relation.SetId(existingRelation.Id);
			// The existing row's Id was copied onto the incoming relation, so this update
			// overwrites that row and its id is returned. For example, a new relation from doc 5
			// to a number already related from doc 5 as row 40 updates row 40 and returns 40.
			Handler.Update(relation);
			return relation.Id;
		}

		/// <summary>
		/// An Id of 0, or an Id whose row no longer exists, goes through Create and its match
		/// check. So Save with Id 12, where row 12 is gone, may return the id of another matching
		/// row rather than 12.
		/// </summary>
		public long Save(PartyRelation relation)
		{
			long id = relation.Id;
			if (id == 0) return Create(relation);

			PartyRelation existing = Handler.Get(id, true);
			if (existing == null) return Create(relation);

			Handler.Update(relation);

			return id;
		}

		public void DeleteAllRelationsWithPartyType(int fromDocId, PartyRelationType partyRelationType)
		{
			var prms = new Dictionary<string, object>();
			prms["fromDocId"] = fromDocId;
			prms["relation"] = (int) partyRelationType;

			// Removes every relation of that type from the party, whatever its target.
			Handler.Delete("FromDocId = @fromDocId and Relation = @relation", prms);
		}

		public void DeleteRelation(int fromDocId, string toPersonalNumber, PartyRelationType partyRelationType)
		{
			var prms = new Dictionary<string, object>();
			prms["fromDocId"] = fromDocId;
			prms["toPersonalNumber"] = toPersonalNumber;
			prms["relation"] = (int) partyRelationType;

			// ToPersonalNumber is compared exactly as passed, with no hyphen stripping here.
			Handler.Delete("FromDocId = @fromDocId and ToPersonalNumber = @toPersonalNumber and Relation = @relation", prms);
		}

		public void DeleteAllRelationsWithFromDocId(int fromDocId)
		{
			var prms = new Dictionary<string, object>();
			prms["fromDocId"] = fromDocId;

			Handler.Delete("FromDocId = @fromDocId", prms);
		}

		public void DeleteAllRelationsWithToDocId(int toDocId)
		{
			var prms = new Dictionary<string, object>();
			prms["toDocId"] = toDocId;

			// Deletes the rows that point at the document, whereas
			// DeleteToDocIdFromAllRelationsWithToDocId keeps them and only clears the link.
			Handler.Delete("ToDocId = @toDocId", prms);
		}

		public void DeleteToDocIdFromAllRelationsWithToDocId(int toDocId)
		{
			var relations = GetRelationsFromToDocId(toDocId);

			foreach (var relation in relations)
			{
				relation.SetToDocId(null);
				Handler.Update(relation);
			}
		}

		public void DeleteSelfRelations(int toDocId)
		{
			var prms = new Dictionary<string, object>();
			prms["toDocId"] = toDocId;

			var relations = Handler.Read("ToDocId = @toDocId AND FromDocId = @toDocId", prms);
		}

		public void ChangeToPersonalNumber(string pnrOld, string pnrNew)
		{
			// The old number must match the stored text exactly; each matching row is rewritten by
			// its own Update call.
			var relations = GetRelationsFromToPersonalNumber(pnrOld);
			foreach (var relation in relations)
			{
				relation.SetToPersonalNumber(pnrNew);
				Handler.Update(relation);
			}
		}


		public PartyRelation Get(long id)
		{
			return Handler.Get(id, false);
		}

		public List<PartyRelation> GetRelationsFromToDocId(int toDocId)
		{
			// A single positional value passed to Read is bound to @param1.
			return Handler.Read("ToDocId = @param1", toDocId);
		}

		public List<PartyRelation> GetRelationsFromToPersonalNumber(string toPersonalNumber)
		{
			return Handler.Read("ToPersonalNumber = @param1", toPersonalNumber);
		}

		public List<PartyRelation> GetUnmatchedFromToPersonalNumber(string toPersonalNumber)
		{
			// Unmatched means the relation names a personal number but has no linked party
			// document yet.
			return Handler.Read("ToDocId is null and ToPersonalNumber = @param1", toPersonalNumber);
		}

		public List<PartyRelation> GetFromDocId(int docId)
		{
			return Handler.Read("FromDocId = @param1", docId);
		}
	}
}
