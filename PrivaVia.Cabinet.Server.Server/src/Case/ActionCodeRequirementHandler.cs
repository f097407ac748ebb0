/*
 * Stores the action codes that journal plans require and checks chosen codes against them.
 * GetWhereClauseForAllRequirements builds the shared SQL filter for a plan and the items on its
 * path, and that filter leaves out inactive action codes. GetAllRequirementsForJournalPlanCode and
 * the search generator both use this filter. Saving replaces a plan's direct rows by deleting them
 * first and then routing each new row through Create, which validates it. AssertRequirementMet
 * expands a required category to its active, applicable descendants.
 * GetActionCodesForJournalPlanCode builds UI DTOs and flags the inherited and direct requirements
 * on them.
 */
using PrivaVia.Cabinet.Server.Server;
using PrivaVia.Cabinet.Server.Server.EnumType;
using PrivaVia.Database;
using PrivaVia.Database.Generic;
using PrivaVia.ErrorHandling;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.ActionCode;
using PrivaVia.Product.F2.Common.EnumType;
using PrivaVia.Utility;
using log4net;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace PrivaVia.Cabinet.Server.Server.Case;

public class ActionCodeRequirementHandler
{
    /// <summary>
    /// Localization delegate, so message strings read as _("...") calls.
    /// </summary>
    private static readonly LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;

    private GenericHandler<ActionCodeRequirement> handler;
    private EnumTypeItemsHandler enumTypeItemsHandler;
    private EnumTypeItemInfoHandler enumTypeItemInfoHandler;

    public ActionCodeRequirementHandler()
    {
        handler = new GenericHandler<ActionCodeRequirement>();
        enumTypeItemsHandler = new EnumTypeItemsHandler();
        enumTypeItemInfoHandler = new EnumTypeItemInfoHandler();
    }

    public List<ActionCodeRequirement> GetAllRequirementsForJournalPlanCode(int journalPlanCode)
    {
        var param = new Dictionary<string, object>();
        var whereClause = GetWhereClauseForAllRequirements(journalPlanCode, param);

        // Terrible public interface for GenericHandler, but it is what it is for now
        return handler.Read(whereClause, param, -1, orderBy: "Id");
    }

    /// <summary>
    /// Generates where clause that pull all requirements for the journal plan code AND 
    /// all the inherited requiremnets.
    /// </summary>
    /// <param name="journalPlanCode"></param>
    /// <param name="parameters">Dictionary with query parameters to hook up further down this call stack</param>
    /// <returns></returns>
    public string GetWhereClauseForAllRequirements(int journalPlanCode, Dictionary<string, object> parameters)
    {
        // A row counts when its journal plan id is on the path dbo.PathToEnumTypeItem returns for
        // @journalPlan, and its action code item is Active with today inside the optional date
        // window. A null bound leaves that side of the window open. The clause names
        // ActionCodeRequirement directly, so it only fits queries over that table.
        string whereClause =
@"JournalPlanEnumTypeItemId in ( select enumTypeItemId from dbo.PathToEnumTypeItem(@journalPlan, 1) )
                       and exists (select 1 
                                     from EnumTypeItems 
                                    where Id = ActionCodeRequirement.ActionCodeEnumTypeItemId
                                      and Active = 1 
                                      and (ActiveFromDate is null or getdate() >= ActiveFromDate) 
                                      and (ActiveToDate is null or getdate() <= ActiveToDate))";

        // Writes into the caller's dictionary so the clause and its value travel together. The
        // indexer overwrites any existing @journalPlan entry instead of adding a second one.
        parameters["@journalPlan"] = journalPlanCode;

        return whereClause;
    }

    /// <summary>
    /// Adds one row without touching the existing ones; Create still validates both ids.
    /// </summary>
    public void AddRequirement(int journalPlanCode, int actionCode)
    {
        var requirement = new ActionCodeRequirement()
        {
            JournalPlanEnumTypeItemId = journalPlanCode,
            ActionCodeEnumTypeItemId = actionCode,
        };
        Create(requirement);
    }

    public void SaveRequirements(
        IEnumerable<ActionCodeRequirement> requirements,
        int journalPlanCode)
    {
        // Deletes only rows stored for exactly this plan, so inherited requirements on ancestor
        // plans stay. Each given requirement is then re-pointed at this plan and created.
        ResetRequirements(journalPlanCode);
        foreach (var requirement in requirements)
        {
            requirement.JournalPlanEnumTypeItemId = journalPlanCode;
            Create(requirement);
        }
    }
    public void SaveRequirements(SaveActionCodeArgs args)
    {
        var requirements = new List<ActionCodeRequirement>();
        // These rows carry only the action code id; the overload above sets the journal plan id.
        foreach (var ac in args.ActionCodeEnumTypeItemId)
        {
            requirements.Add(new ActionCodeRequirement()
            {
                ActionCodeEnumTypeItemId = (int)ac
            });
        }
        SaveRequirements(requirements, args.journalPlanCode);
    }

    /// <param name="requirement"></param>
    /// <param name="actionCodes"></param>
    /// <returns>The EnumTypeItem.Id of the fulfilling action code.</returns>
    /// <exception cref="ValidationException"></exception>
    public int AssertRequirementMet(ActionCodeRequirement requirement, IEnumerable<int> actionCodes)
    {
        // Expands the required category into its active, applicable items. The HashSet makes each
        // membership check constant-time.
        var validActionCodes = new HashSet<int>(GetValidActionCodes(requirement.ActionCodeEnumTypeItemId));
        foreach (var actionCode in actionCodes)
        {
            // Returns the first matching code in the caller's order. For example, codes [7, 12]
            // with only 12 valid return 12.
            if (validActionCodes.Contains(actionCode)) return actionCode;
        }

        // Reached when nothing matches, including for an empty actionCodes. A requirement built
        // with a constructor has null titles, and these format as empty text.
        throw new ValidationException(_("The journal plan '{0}' requires an actioncode from the category '{1}'.\n\nPlease select an actioncode in the category '{1}'.",
            requirement.JournalPlanTitle, requirement.ActionCodeTitle));
    }

    private List<int> GetValidActionCodes(int actionCodeCategory)
    {
        // Unlike the requirement filter, this keeps items with applicable = 1 and active = 1 and
        // does not look at ActiveFromDate or ActiveToDate.
        string sql =
@"select child.id
                       from dbo.EnumTypeItemChildren(@actionCodeCategory, 1) child
                       join EnumTypeItems on child.id = EnumTypeItems.id
                       where applicable = 1
                         and active = 1";

        var dbHandler = new DBHandler();
        var command = dbHandler.BuildCommand(sql);
        command.Parameters.AddWithValue("@actionCodeCategory", actionCodeCategory);

        var validActionCodes = new List<int>();
        foreach (DataRow row in dbHandler.SqlQuery(command).Tables[0].Rows)
        {
            // Unboxes each id as int, matching the int ids that requirements store.
            validActionCodes.Add((int)row["id"]);
        }
        return validActionCodes;
    }

    private List<ActionCodeRequirement> GetRequirementsForJournalPlanCode(int journalPlanCode)
    {
        // Reads only the plan's own rows, with no inherited ones and no active-date filter.
        // ResetRequirements therefore also deletes rows that point at inactive codes.
        return handler.Read("JournalPlanEnumTypeItemId = @journalPlanCode", new { journalPlanCode = journalPlanCode }, -1, orderBy: "Id");
    }

    private void ResetRequirements(int journalPlanCode)
    {
        foreach (var requirement in GetRequirementsForJournalPlanCode(journalPlanCode))
        {
            Delete(requirement);
        }
    }

    // Get request dto for cabinet ui
    public List<ActionCodeDTO> GetActionCodesForJournalPlanCode(GetActionCodesArgs args)
    {
        // Lists one level of action codes: the children of ActionCodeParent when it is set,
        // otherwise a FirstLevel search of the action code type.
        var actionCodes = enumTypeItemInfoHandler.SearchWithInfo(new EnumSearchArguments()
        {
            ParentId = args.ActionCodeParent,
            FirstLevel = !args.ActionCodeParent.HasValue,
            TypeId = EnumTypeConstants.ActionCodeEnumTypeId
        }, int.MaxValue);

        // Each item's active state is evaluated against DateTime.Now. Flags start as the DTO
        // constructor sets them.
        var actionCodeDtos = actionCodes
            .Select(e => new ActionCodeDTO(e.Id, e.ParentId, e.Title, e.IsActive(DateTime.Now), e.HasChildren, args.JournalPlanCode, args.JournalPlanParentCode))
            .ToList();

        // Possibly not the best place to calculate this, but the DTO does
        // not have access to inherited flags.

        List<ActionCodeRequirement> inheritedRequirements = [];

        if (args.JournalPlanParentCode.HasValue)
        {
            // The parent's full set is used, so requirements inherited by the parent count too. A
            // requirement whose action code is not among the listed DTOs is skipped.
            inheritedRequirements = GetAllRequirementsForJournalPlanCode(args.JournalPlanParentCode.Value);
            foreach (var parentRequirement in inheritedRequirements)
            {
                var dto = actionCodeDtos.FirstOrDefault(r => r.Id == parentRequirement.ActionCodeEnumTypeItemId);
                if (dto is not null)
                {
                    dto.IsSelected = true;
                    dto.CanEdit = false;
                    dto.IsInherit = true;
                }
            }
        }

        // Direct requirements run second so that they can mark rows editable. For example, if the
        // parent requires 5 and the plan requires 5 and 9, then 5 stays locked and inherited and 9
        // becomes editable.
        if (args.JournalPlanCode.HasValue)
        {
            var requirements = GetRequirementsForJournalPlanCode(args.JournalPlanCode.Value);
            foreach (var requirement in requirements)
            {
                var dto = actionCodeDtos.FirstOrDefault(r => r.Id == requirement.ActionCodeEnumTypeItemId);
                if (dto is not null)
                {
                    // It is possible to specify a requirement that also exists in the inherited requirements for this
                    // journal plan. This should allow you to make an inherited requirement mandatory, for instance. If a
                    // requirement exists in the list of inherited ones, we don't want to set IsInherit to false. The 
                    // configured requirement takes precedence.
                    var isConfiguredInheritedRequirement = inheritedRequirements.Any(pr => pr.ActionCodeEnumTypeItemId == requirement.ActionCodeEnumTypeItemId);
                    if (isConfiguredInheritedRequirement)
                    {
                        continue;
                    }

                    dto.IsSelected = true;
                    dto.CanEdit = true;
                    dto.IsInherit = false;
                }
            }
        }
        return actionCodeDtos;
    }

    private void Create(ActionCodeRequirement requirement)
    {
        // Both ids must resolve to an item and the action code must be active now, otherwise
        // ArgumentException is thrown. The journal plan's own active state is not checked.
        if (enumTypeItemsHandler.GetItemByIdLocalized(requirement.JournalPlanEnumTypeItemId) == null)
            throw new ArgumentException($"Unknown journalplan specified (id={requirement.JournalPlanEnumTypeItemId})");
        var actioncode = enumTypeItemsHandler.GetItemByIdLocalized(requirement.ActionCodeEnumTypeItemId);
        if (actioncode == null)
            throw new ArgumentException($"Unknown actioncode specified (id={requirement.ActionCodeEnumTypeItemId})");
        if (!actioncode.IsActive(DateTime.Now))
            throw new ArgumentException($"The actioncode {actioncode.Title} (id={actioncode.Id}) is inactive. Requirements should specify an active actioncode (or actioncodecategory).");
        handler.Create(requirement);
    }

    private void Delete(ActionCodeRequirement requirement)
    {
        handler.Delete(requirement);
    }

}
