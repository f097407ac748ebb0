/*
 * Returns the shared checks as a bare condition on CaseTemplate.Id, for use inside a query that
 * reads the CaseTemplate table.
 */
namespace PrivaVia.Cabinet.Server.Server.CaseTemplates.SQL;

internal sealed class CaseTemplatesAccessCheck : CaseTemplateAccessCheckBase
{
    protected override string CaseTemplateId => "CaseTemplate.Id";

    public override string Get(bool skipUnitCheck)
    {
        return $@"
          ({AccessRestrictionCheck})
          {(skipUnitCheck ? "" : UnitCheck)}";
    }
}
