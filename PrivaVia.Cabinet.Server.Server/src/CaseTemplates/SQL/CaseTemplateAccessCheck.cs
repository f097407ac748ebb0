/*
 * Wraps the shared checks in a SELECT 1 that returns a row only when the template given by
 * @CaseTemplateId is accessible.
 */
namespace PrivaVia.Cabinet.Server.Server.CaseTemplates.SQL;

internal sealed class CaseTemplateAccessCheck : CaseTemplateAccessCheckBase
{
    protected override string CaseTemplateId => "@CaseTemplateId";

    public override string Get(bool skipUnitCheck)
    {
        return $@"
          SELECT 1 WHERE
          ({AccessRestrictionCheck})
          {(skipUnitCheck ? "" : UnitCheck)}";
    }
}
