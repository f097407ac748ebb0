/*
 * Builds SQL text that decides whether the current staff member may use a case template.
 * Subclasses decide how the template id is written, as a parameter or a column reference. Each
 * fragment is generated on first use and cached per instance. The text expects the caller to bind
 * a staff id parameter.
 */
namespace PrivaVia.Cabinet.Server.Server.CaseTemplates.SQL;

internal abstract class CaseTemplateAccessCheckBase
{
    private string _unitCheck;
    private string _findAccessRestrictionItems;
    private string _findAccessRestrictionReferences;
    private string _accessRestrictionCheck;

    protected abstract string CaseTemplateId { get; }

    public abstract string Get(bool skipUnitCheck);

    /// <summary>
    /// Starts with AND, so it must follow another condition. It passes when the template has no
    /// units, or when any of its unit references is in IdentityReferenceMyUnit. It also passes when
    /// a unit reference resolves to an organization on the path of one of the staff member's 'job'
    /// memberships that is current now.
    /// </summary>
    protected string UnitCheck =>
        _unitCheck ??= GenerateUnitCheck();

    string GenerateUnitCheck()
    {
        return $@"
        AND
        (
	        NOT EXISTS
	        (
		        select 1 from CaseTemplateUnit where CaseTemplateId = {CaseTemplateId}
	        )

	        OR

	        EXISTS
	        (
		        select 1 from [IdentityReferenceMyUnit] where 
			        IdentityReferenceId in (select id from IdentityReference where 
			          Reference in (select Reference from CaseTemplateUnit where CaseTemplateId = {CaseTemplateId}))
	        )

	        OR

          EXISTS
          (
	          select 1 as result from [IdentityReferenceUnit] 
	          join IdentityReferenceParty on IdentityReferencePartyId=IdentityReferenceId 
	          join Doc on docSearchId = partyNumber 
	          where IdentityReferenceId in 
	          ( 
		          select id from IdentityReference 
		          where Reference in (select Reference from CaseTemplateUnit where CaseTemplateId = {CaseTemplateId})
	          ) 
	          AND Doc.id in 
	          (
		          select distinct p.id from Membership
		          join TrustCode on TrustCode.trustCode = Membership.trustCode
		          cross apply (select * from PathToOrganization(OrgId)) p
		          where Membership.StaffId = @staffId AND startDate <= GETDATE() AND endDate > GETDATE() AND trustCategory = 'job' AND OrgId is not null
	          )
          )
        )"; 
    }

    /// <summary>
    /// Selects the template's items with Type 6; their selected items make up the access
    /// restriction.
    /// </summary>
    string FindAccessRestrictionItems =>
        _findAccessRestrictionItems ??= GenerateFindAccessRestrictionItems();

    string GenerateFindAccessRestrictionItems()
    {
        return $"select id from CaseTemplateItem where CaseTemplateId = {CaseTemplateId} AND Type = 6";
    }

    /// <summary>
    /// Maps the references chosen in those Type 6 items to IdentityReference ids.
    /// </summary>
    string FindAccessRestrictionReferences
    {
        get
        {
            if (_findAccessRestrictionReferences == null)
            {
                _findAccessRestrictionReferences = @" 
					select id from IdentityReference where 
					  Reference in (select Reference from CaseTemplateSelectedItem where
						  CaseTemplateItemId in (" + FindAccessRestrictionItems + "))";
            }
            return _findAccessRestrictionReferences;
        }
    }

    /// <summary>
    /// Passes when the Type 6 items have no selections at all. It also passes when a selected
    /// reference is in IdentityReferenceMe or IdentityReferenceMyUnit, or resolves through
    /// IdentityReferenceUser to the staff member. A selected access group, team or unit reference
    /// passes when its organization's access group contains the staff member.
    /// </summary>
    protected string AccessRestrictionCheck
    {
        get
        {
            if (_accessRestrictionCheck == null)
            {
                _accessRestrictionCheck = $@"
	        NOT EXISTS
	        (
		        select 1 from CaseTemplateSelectedItem 
            where CaseTemplateItemId in ({FindAccessRestrictionItems})
	        )

	        OR

	        EXISTS
	        (
		        select 1 from [IdentityReferenceMe] 
            where IdentityReferenceId in ({FindAccessRestrictionReferences})
	        )

	        OR

	        EXISTS
	        (
	          select 1 from [IdentityReferenceMyUnit] 
            where IdentityReferenceId in ({FindAccessRestrictionReferences})
	        )

	        OR

          EXISTS
          (
	          select 1 as result where @staffid in
	          (
		          select staffid from [user] where docSearchId in 
              ( 
			          select partyNumber from [IdentityReferenceUser] 
                join IdentityReferenceParty on IdentityReferencePartyId = IdentityReferenceId 
                where IdentityReferenceId in ({FindAccessRestrictionReferences})
		          )

		          union

		          select staffid from EmployeeGroup where groupid in 
		          (
			          select accessgroupId from Organization where docSearchId in 
			          (
				          select partynumber docSearchId from IdentityReferenceParty join
				          (
					          select IdentityReferencePartyId from [IdentityReferenceAccessGroup] 
					          union 
					          select IdentityReferencePartyId from [IdentityReferenceTeam] 
					          union
					          select IdentityReferencePartyId from [IdentityReferenceUnit] 
				          ) x on IdentityReferencePartyId = IdentityReferenceId
				          where IdentityReferencePartyId in
				          (
					          select IdentityReferenceId from IdentityReferenceParty 
                    where IdentityReferenceId in ({FindAccessRestrictionReferences})
				          )
			          )
              )
		        )
	        )";
            }
            return _accessRestrictionCheck;
        }
    }
}
