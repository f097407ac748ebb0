/*
 * Stores and removes the unit references attached to case templates, using generic handlers over
 * the CaseTemplateUnit table. Saving checks for an existing row for each reference before
 * inserting, so this path never adds a second row with the same template and reference. Reading
 * returns only the reference strings. Deletes filter by template, by template and reference, or by
 * UnitDocId. A second handler reads the same table with UnitDocId included, for conversion.
 */
using PrivaVia.Database.Generic;
using log4net;
using System.Collections.Generic;
using System.Linq;
using PrivaVia.Utility;

namespace PrivaVia.Cabinet.Server.Server.CaseTemplates;

public class CaseTemplateUnitHandler
{
    private readonly ILog Logger = log4net.LogManager.GetLogger(typeof(CaseTemplateUnitHandler));
    private static LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;
    private GenericHandler<CaseTemplateUnit> Handler;
    private GenericHandler<CaseTemplateUnitForConversion> HandlerForConversion;

    public CaseTemplateUnitHandler()
    {
        Handler = new();
        HandlerForConversion = new();
    }

    /// <summary>
    /// Costs one read per reference plus one insert for each new one. A list holding "A" twice
    /// inserts "A" once, and an empty list does nothing.
    /// </summary>
    public void SaveCaseTemplateUnits(int caseTemplateId, List<string> references)
    {
        foreach (var reference in references)
        {
            var unit = new CaseTemplateUnit
            {
                CaseTemplateId = caseTemplateId,
                Reference = reference
            };
            if (!UnitExists(unit)) Handler.Create(unit);
        }
    }

    public List<string> GetReferencesFromCaseTemplate(int caseTemplateId)
    {
        return Handler.Read("CaseTemplateId = @param1", caseTemplateId).Select(c => c.Reference).ToList();
    }

    public List<CaseTemplateUnitForConversion> GetAllCaseTemplateUnitsForConversion()
    {
        return HandlerForConversion.ReadAll();
    }

    public void DeleteCaseTemplateUnits(int caseTemplateId)
    {
        Handler.Delete("CaseTemplateId = @param1", caseTemplateId);
    }

    public void DeleteCaseTemplateUnit(int caseTemplateId, string reference)
    {
        Handler.Delete("CaseTemplateId = @param1 AND Reference = @param2", caseTemplateId, reference);
    }

    public void UnitHasBeenDeleted(int unitDocId)
    {
        Handler.Delete("UnitDocId = @param1", unitDocId);
    }

    public void UpdateCaseTemplateUnit(CaseTemplateUnit caseTemplateUnit)
    {
        Handler.Update(caseTemplateUnit);
    }

    private bool UnitExists(CaseTemplateUnit unit)
    {
        return Handler.Read("CaseTemplateId = @param1 AND Reference = @param2", unit.CaseTemplateId, unit.Reference).Count > 0;
    }
}
