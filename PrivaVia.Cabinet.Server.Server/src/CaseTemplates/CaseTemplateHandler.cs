/*
 * Reads, creates, updates and deletes case templates through a generic handler over the
 * CaseTemplate table, filtering by the current user's access where asked. The current user is
 * resolved from the object container on every property read, so each call sees the context active
 * at that moment. Create and Update validate the title and stamp the audit fields before writing,
 * and both then re-read the stored row. Access filters come from SQL fragments that expect an
 * @staffId parameter.
 */
using PrivaVia.APM;
using PrivaVia.Castle;
using PrivaVia.Cabinet.Server.Server.CaseTemplates.SQL;
using PrivaVia.Database.Generic;
using PrivaVia.ErrorHandling;
using PrivaVia.Log;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.CaseTemplates;
using PrivaVia.Product.F2.Common.CaseTemplates.ErrorHandling;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Utility;
using System.Data.SqlClient;
using PrivaVia.Database;

namespace PrivaVia.Cabinet.Server.Server.CaseTemplates;

public class CaseTemplateHandler
{
    private static readonly LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;
    private ICurrentUserService CurrentUserService => ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>();
    private ICurrentUserInformation CurrentUserContext => CurrentUserService.Context;
    private EsdhUserInfo CurrentUserInfo => CurrentUserContext.CurrentUserInfo;
    
    private ILog Logger { get; } = LogManager.GetLogger(typeof(CaseTemplateHandler));
    private GenericHandler<CaseTemplate> Handler { get; } = new ();

    /// <summary>
    /// Chooses how far reads are filtered: no filter at all, the access filter without the unit
    /// part, or the full filter.
    /// </summary>
    public enum AccessCheck
    {
        SkipAccessCheckEntirely,
        SkipUnitCheck,
        FullAccessCheck
    }
    
    public List<CaseTemplate> GetCaseTemplates(AccessCheck accessCheck)
    {       
        using var _ = APMGlobal.ExecuteInAPMSpan();
        switch (accessCheck)
        {
            case AccessCheck.SkipAccessCheckEntirely:
                return Handler.ReadAll();
            default:
            {
                // Any mode other than SkipAccessCheckEntirely gets a WHERE fragment, which is
                // passed true only for SkipUnitCheck and false for FullAccessCheck.
                var sqlCheck = new CaseTemplatesAccessCheck().Get(accessCheck == AccessCheck.SkipUnitCheck);
                return Handler.Read(sqlCheck, new Dictionary<string, object?>
                {
                    {"@staffId", CurrentUserInfo.StaffId}
                });
            }
        }
    }

    /// <summary>
    /// Returns whole CaseTemplate rows, not just titles. EXCEPT removes every accessible row that
    /// also appears among the invalid ones; both sides select CaseTemplate.*, so rows are compared
    /// column by column.
    /// </summary>
    public List<CaseTemplate> GetValidCaseTemplateTitles(AccessCheck accessCheck)
    {
        var sqlCheck = new CaseTemplatesAccessCheck().Get(accessCheck == AccessCheck.SkipUnitCheck);
        var accessibleTemplates = $"select distinct CaseTemplate.* from CaseTemplate where {sqlCheck}";
        // A template drops out when one of its selected references no longer exists, or when a
        // reference user points at a party number that no user has.
        var invalidTemplates = @"select distinct CaseTemplate.*
          from CaseTemplate
          left join CaseTemplateItem CTI on CaseTemplate.Id=CTI.CaseTemplateId
          left join CaseTemplateSelectedItem CTSI on CTI.Id=CTSI.CaseTemplateItemId
          left join IdentityReference IR on CTSI.Reference=IR.Reference
          left join IdentityReferenceUser IRU on IR.Id=IRU.IdentityReferencePartyId
          left join IdentityReferenceParty IRP on IR.Id=IRP.IdentityReferenceId
          left join [User] U on U.DocSearchId=IRP.PartyNumber
          where (CTSI.Id is not null and IR.Reference is null)
          OR (IRU.IdentityReferencePartyId is not null and U.id is null)";
        // For example, a template with a selected reference "X" that has no IdentityReference row
        // gets IR.Reference null, lands in the invalid set and is dropped.
        var sqlQuery = $"{accessibleTemplates} except\n{invalidTemplates}";      
        return Handler.ReadFromRawSql(sqlQuery, new Dictionary<string, object?>
        {
            {"@staffId", CurrentUserInfo.StaffId}
        });
    }
    
    /// <summary>
    /// Throws MissingResourceException instead of returning null, so Update also fails when the
    /// template has been deleted.
    /// </summary>
    public CaseTemplate GetCaseTemplate(int id)
    {
        return Handler.GetNullable(id)
               ?? throw new MissingResourceException(_("Could not find case template. It may have been deleted.")); 
    }

    public CaseTemplate Create(CaseTemplate caseTemplate)
    {
        ValidateTitle(caseTemplate.Title!);
        
        // Created and LastUpdated are both taken from the DBHandler's Now, and both audit users
        // are set to the caller.
        var dbHandler = new DBHandler();
        
        caseTemplate.Created = dbHandler.Now;
        caseTemplate.CreatedBy = CurrentUserInfo.StaffId;
        caseTemplate.LastUpdated = dbHandler.Now;
        caseTemplate.LastUpdatedBy = CurrentUserInfo.StaffId;
        
        var id = Handler.Create(caseTemplate);
        return Handler.Get(caseTemplate.Id);
    }

    /// <summary>
    /// The title is validated only when it changed, so saving a template under its own title does
    /// not trip the duplicate check. Created and CreatedBy are copied from the stored row, so
    /// callers cannot change them.
    /// </summary>
    public CaseTemplate Update(CaseTemplate caseTemplate)
    {
        var oldCaseTemplate = GetCaseTemplate(caseTemplate.Id);
        if(!oldCaseTemplate.Title.Equals(caseTemplate.Title)) ValidateTitle(caseTemplate.Title);
        caseTemplate.Created = oldCaseTemplate.Created;
        caseTemplate.CreatedBy = oldCaseTemplate.CreatedBy;
        caseTemplate.LastUpdated = new DBHandler().Now;
        caseTemplate.LastUpdatedBy = CurrentUserInfo.StaffId;
        Handler.Update(caseTemplate);
        return Handler.Get(caseTemplate.Id);
    }

    public void DeleteCaseTemplate(int caseTemplateId)
    {
        Handler.DeleteById(caseTemplateId);
    }

    /// <summary>
    /// Runs the single-template access query (CaseTemplateAccessCheck) with the template id and
    /// staff id. It returns true whenever the scalar result is non-null.
    /// </summary>
    public bool HasAccessToCaseTemplate(int caseTemplateId, int staffId, bool skipUnitCheck)
    {
        using var _ = APMGlobal.ExecuteInAPMSpan();
        
        var dbHandler = new DBHandler();
        var sqlCommand = dbHandler.BuildCommand(new CaseTemplateAccessCheck().Get(skipUnitCheck));
        
        sqlCommand.Parameters.AddWithValue("@CaseTemplateId", caseTemplateId);
        sqlCommand.Parameters.AddWithValue("@staffid", staffId);
        
        var count = (int?) dbHandler.ExecuteScalar(sqlCommand);
        return count.HasValue;
    }

    /// <summary>
    /// Returns null when no template has that title, and the first match otherwise.
    /// </summary>
    public CaseTemplate GetByTitle(string title)
    {
        return Handler.Read("Title = @param1", title).FirstOrDefault();
    }

    /// <summary>
    /// A null or blank title raises ValidationException; a title already stored raises
    /// CaseTemplateDuplicateTitleException.
    /// </summary>
    private void ValidateTitle(string title)
    {
        if(string.IsNullOrWhiteSpace(title)) throw new ValidationException(_("The case template can not have an empty title."));
        if(IsTitleUsed(title)) throw new CaseTemplateDuplicateTitleException(title, _("There already exists a case template with the title: '{0}'.", title));
    }

    private bool IsTitleUsed(string title)
    {
        var caseTemplate = Handler.Read("Title = @param1", title);
        return caseTemplate.Count > 0;
    }
}
