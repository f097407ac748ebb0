/*
 * Loads organization units from the database as DisplayUnit objects and can assemble them into a
 * tree. GetAuthorityOrgStructure reads every qualifying unit under the caller's authority in one
 * query. It groups those units by parent id with GenerateParentDictionary and then links children
 * recursively from the authority unit down. GetFromOrgDocIds and GetFromOrgDocId return flat units
 * with only their parent id set and no children.
 */
using System.Linq;
using System.Data;
using System.Collections.Generic;
using System.Data.SqlClient;
using PrivaVia.Database;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.Party;
using CuttingEdge.Conditions;

namespace PrivaVia.Cabinet.Server.Server.Party
{
	public static class DisplayUnitHandler
	{
		/// <summary>
		/// Maps each row to a DisplayUnit of organization id, parent id, name and email, keeping
		/// the row order.
		/// </summary>
		private static List<DisplayUnit> ReadDisplayUnits(DataTable dt)
		{
			List<DisplayUnit> units = new List<DisplayUnit>();

			foreach (DataRow row in dt.Rows)
			{
				units.Add(new DisplayUnit
				(
					PartyHandlerUtility.GetIf<int>("orgDocId", row),
					PartyHandlerUtility.GetIf<int?>("parentDocId", row),
					PartyHandlerUtility.GetIf<string>("name", row),
					PartyHandlerUtility.GetIf<string>("email", row)
				));
			}

			return units;
		}

		/// <summary>
		/// Groups units under their parent's doc id, and units with no parent id are left out. For
		/// example, A(1, no parent), B(2, parent 1) and C(3, parent 1) give {1: [B, C]}. Within
		/// each list the units keep their input order, so the name ordering of the query carries
		/// over to the children.
		/// </summary>
		private static Dictionary<int, List<DisplayUnit>> GenerateParentDictionary(List<DisplayUnit> units)
		{ 
			Dictionary<int, List<DisplayUnit>> dict = new Dictionary<int, List<DisplayUnit>>();
			foreach (DisplayUnit unit in units)
			{
				if (unit.ParentDocId.HasValue)
				{ 
					if (dict.ContainsKey(unit.ParentDocId.Value))
						dict[unit.ParentDocId.Value].Add(unit);
					else
						dict[unit.ParentDocId.Value] = new List<DisplayUnit>() { unit };
				}
			}

			return dict;
		}

		/// <summary>
		/// Throws through CuttingEdge.Conditions when uinf or its AuthorityId is null.
		/// </summary>
		public static DisplayUnit GetAuthorityOrgStructure(UserInfo uinf)
		{
			Condition.Requires(uinf, nameof(uinf)).IsNotNull();
			Condition.Requires(uinf.AuthorityId, "uinf.AuthorityId").IsNotNull();
			int authorityId = uinf.AuthorityId.Value;

			List<DisplayUnit> units = GetAllAuthorityDisplayUnits(authorityId);
			Dictionary<int, List<DisplayUnit>> parentLookup = GenerateParentDictionary(units);

			// Returns null when the authority itself is not among the rows the query returned.
			DisplayUnit authorityUnit = units.FirstOrDefault(u => u.DocId == authorityId);
			if (authorityUnit == null) return null;

			BuildUnitStructure(authorityUnit, parentLookup);

			return authorityUnit;
		}

		/// <summary>
		/// Sets Children from the lookup by reference and then recurses into each child. Units with
		/// no entry keep the Children value they were built with. In the 1 → [B, C] example, B and
		/// C are visited next and stay as leaves.
		/// </summary>
		private static void BuildUnitStructure(DisplayUnit unit, Dictionary<int, List<DisplayUnit>> unitDictionary)
		{
			if (unitDictionary.ContainsKey(unit.DocId) && unitDictionary[unit.DocId] != null)
			{
				unit.Children = unitDictionary[unit.DocId];
				foreach (DisplayUnit childUnit in unit.Children)
				{
					BuildUnitStructure(childUnit, unitDictionary);
				}
			}
		}
		/// <summary>
		/// Returns units whose ids come from ChildOrganizations for the authority. A unit is kept
		/// only if it is active (docActive = 1), has a parent row, and has a type that is not a
		/// team and is either unrestricted or an authority. Rows are sorted by name.
		/// </summary>
		private static List<DisplayUnit> GetAllAuthorityDisplayUnits(int authorityId)
		{
			string sql = @"
select parentOrg.organizationId parentDocId,
  org.organizationId orgDocId,
  org.docTitle name,
  org.OrganizationEmail email
from Organization org join ChildOrganizations(@authorityDocId, 1, 1) authUnits on authUnits.id = org.organizationId 
  join Organization parentOrg on org.organizationParentOrgId = parentOrg.organizationId and org.docActive = 1
  join OrganizationType on org.OrganizationType = OrganizationType.name and ((OrganizationType.isRestricted = 0 or OrganizationType.isAuthority = 1) and OrganizationType.isTeam = 0)
order by name";
			DBHandler dbh = new DBHandler();
			SqlCommand cmd = dbh.BuildCommand(sql);
			cmd.Parameters.AddWithValue("@authorityDocId", authorityId);
			DataSet set = dbh.SqlQuery(cmd);
			return ReadDisplayUnits(set.Tables[0]);
		}
		/// <summary>
		/// A null or empty list returns an empty result without a query, which also avoids building
		/// an empty "in ()" clause.
		/// </summary>
		public static List<DisplayUnit> GetFromOrgDocIds(List<int> docIds)
		{
			if (docIds == null || docIds.Count == 0) return new List<DisplayUnit>();

			// The ids are joined with ", " into the in-list, so [3, 7] becomes "in (3, 7)". The
			// inner join to the parent drops organizations that have no parent, and the result
			// order is not specified.
			string sql = $@"select parentOrg.organizationId parentDocId,
  org.organizationId orgDocId,
  org.docTitle name,
  org.OrganizationEmail email
from Organization org 
  join Organization parentOrg on org.organizationParentOrgId = parentOrg.organizationId and org.organizationid in ({PrivaVia.StringUtility.Utility.SmartJoin("", "", ", ", docIds.Select(i => i.ToString()).ToArray())})";
			DBHandler dbh = new DBHandler();
			SqlCommand cmd = dbh.BuildCommand(sql);
			DataSet set = dbh.SqlQuery(cmd);
			return ReadDisplayUnits(set.Tables[0]);
		}
		/// <summary>
		/// Returns null when the id does not match an organization that has a parent. The activity
		/// and type filters are not applied here.
		/// </summary>
		public static DisplayUnit GetFromOrgDocId(int orgDocId)
		{
			string sql = @"select parentOrg.organizationId parentDocId,
  org.organizationId orgDocId,
  org.docTitle name,
  org.OrganizationEmail email
from Organization org 
  join Organization parentOrg on org.organizationParentOrgId = parentOrg.organizationId and org.organizationid = @orgDocId";
			DBHandler dbh = new DBHandler();
			SqlCommand cmd = dbh.BuildCommand(sql);
			cmd.Parameters.AddWithValue("@orgDocId", orgDocId);
			DataSet set = dbh.SqlQuery(cmd);
			return ReadDisplayUnits(set.Tables[0]).FirstOrDefault();
		}
	}
}
