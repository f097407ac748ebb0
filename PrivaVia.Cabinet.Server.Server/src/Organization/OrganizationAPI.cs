using PrivaVia.ErrorHandling;
using PrivaVia.Utility;
using System;
using System.Collections;
using System.Data;

namespace PrivaVia.Cabinet.Server.Server.Organization
{
	/// <summary>Organization API for cases.</summary>
	public class OrganizationAPI : Database.QueryBuilder
	{
		/// <summary>Cache on the resolved application setting.</summary>
		public static readonly AppSetting<string> DefaultCountryCode = new AppSetting<string>("Organization.DefaultCountryCode", "DK");

		public OrganizationAPI() : base("Organization")
		{ }

		public override int Insert(Hashtable data)
		{
			// A top-level organisation has no parent. Inactive-to defaults to the largest date and
			// the active flag defaults to 1.
			data["organizationParentOrgId"] = DBNull.Value;
			data["docActiveTo"] = data["docActiveTo"] == null ? new DateTime(9999, 12, 31) : data["docActiveTo"];
			data["docActive"] = data["docActive"] == null ? 1 : data["docActive"];
			SetCountryCodeIfNotSet(data);

			var orgId = base.Insert(data);

			var dataToUpdateWith = new Hashtable();
			// The top-org id needs the generated key, so it is written by a second update after
			// the insert, and the new row points to itself.
			dataToUpdateWith["organizationTopOrgId"] = orgId;

			this.Update("organizationId=@param1", dataToUpdateWith, null, orgId);

			return orgId;
		}

		public int InsertSubOrganization(Hashtable data, DataRow parentOrg)
		{
			data["organizationParentOrgId"] = parentOrg["organizationId"];
			// A sub-organisation takes its top id from the parent row, which must already hold it.
			data["organizationTopOrgId"] = parentOrg["organizationTopOrgId"];
			data["docActiveTo"] = data["docActiveTo"] == null ? new DateTime(9999, 12, 31) : data["docActiveTo"];
			data["docActive"] = data["docActive"] == null ? 1 : data["docActive"];
			SetCountryCodeIfNotSet(data);

			return base.Insert(data);
		}

		private void SetCountryCodeIfNotSet(Hashtable data)
		{
#pragma warning disable CA1307 // Specify StringComparison
			// Only a missing key is filled; a key present with a null value is kept.
			if (!data.ContainsKey("organizationCountryCode"))
				data["organizationCountryCode"] = DefaultCountryCode.Value;
#pragma warning restore CA1307 // Specify StringComparison
		}

		public void MoveOrganization(int orgIdFrom, int orgIdTo)
		{
			if (orgIdFrom == orgIdTo)
				throw new CriticalException("An organization cannot be set as a sub-organization of itself.");

			var toOrgRow = Get(orgIdTo);
			// The moved organisation takes the destination's top id, and so do its own descendants
			// at the end.
			var topOrgId = (int)toOrgRow["organizationTopOrgId"];

			// Sanity check that the 'from' organization is not already a parent of the 'to' organization.
			var currentInspectedRow = toOrgRow;
			// Walks from the destination up to its top. If the organisation being moved is found
			// as an ancestor, the child on that path is first moved up to the moved organisation's
			// parent, or made top-level when there is no parent, so no cycle is formed.
			while ((int)currentInspectedRow["organizationID"] != topOrgId)
			{
				var potentialParentRow = this.GetParent(currentInspectedRow);
				if ((int)potentialParentRow["organizationID"] == orgIdFrom)
				{
					if (Convert.IsDBNull(potentialParentRow["organizationParentOrgId"]))
					{
						var childId = (int)currentInspectedRow["organizationID"];
						var treeUpdate = new Hashtable();
						treeUpdate["organizationTopOrgId"] = childId;
						this.Update("organizationTopOrgId=@param1", treeUpdate, null, orgIdFrom);
						var detachUpdate = new Hashtable();
						detachUpdate["organizationParentOrgId"] = DBNull.Value;
						this.Update("organizationId=@param1", detachUpdate, null, childId);
						topOrgId = childId;
					}
					else
						this.MoveOrganization((int)currentInspectedRow["organizationID"], (int)potentialParentRow["organizationParentOrgId"]);
					break;
				}

				currentInspectedRow = potentialParentRow;
			}

			var dataToUpdateWith = new Hashtable();
			dataToUpdateWith["organizationParentOrgId"] = orgIdTo;
			dataToUpdateWith["organizationTopOrgId"] = topOrgId;

			this.Update("organizationId=@param1", dataToUpdateWith, null, orgIdFrom);
			this.ExecuteNonQuery(@"with subOrgs as (select organizationId from Organization where organizationParentOrgId=@param1
				union all select org.organizationId from Organization org join subOrgs on org.organizationParentOrgId=subOrgs.organizationId)
				update Organization set organizationTopOrgId=@param2 where organizationId in (select organizationId from subOrgs)", orgIdFrom, topOrgId);
		}

		private DataRow GetParent(DataRow childRow)
		{
			return Get((int)childRow["organizationParentOrgId"]);
		}
	}
}
