/*
 * Turns one action of an Action task, read from XML, into a runtime ActionTaskAction and validates
 * it beforehand. The Dossier, Script and F2Script children each become a
 * RelatedItemActionDefinition that shares this element's ItemKey, FindDossierWhere and lock
 * settings. The Case child becomes a CaseActionDefinition. Each is wrapped in an ItemAction marked
 * as coming from a task action. Check and GetUsedFieldsInExpressions build these definitions again
 * from the same properties instead of storing them, so changing a property affects all three
 * paths.
 */
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideValidating;
using PrivaVia.ErrorHandling;
using PrivaVia.Product.F2.Common.TaskManagement.Fields;
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Definitions;

public class ActionTaskActionDefinition : ActionTaskBaseActionDefinition
{
    /// <summary>
    /// A TaskKey (lower case) or an action key. If not specified the Dossier task's dossier will be used.
    /// </summary>
    [XmlAttribute("ItemKey")]
    public string ItemKey { get; set; }

    /// <summary>
    /// An expression specifying how to find the dosier to use in Foreach-context.
    /// </summary>
    [XmlAttribute("FindDossierWhere")]
    public string FindDossierWhere { get; set; }

    /// <summary>
    /// Specifies whether the found dossier should be locked during the update
    /// </summary>
    [XmlAttribute("LockOnFoundDossier")]
    public bool LockOnFoundDossier { get; set; }

    /// <summary>
    /// XmlSerializer sets this to true when the LockOnFoundDossier attribute is present. That lets
    /// an explicit false be told apart from an absent attribute. It is passed on with
    /// LockOnFoundDossier to every related-item definition built here.
    /// </summary>
    [XmlIgnore]
    public bool LockOnFoundDossierSpecified { get; set; }

    [XmlElement("Script")]
    public ActionScriptDefinition Script { get; set; }


    [XmlElement("F2Script")]
    public ActionF2ScriptDefinition F2Script { get; set; }

    [XmlElement("Dossier")]
    public ActionTaskActionForDossierDefinition Dossier { get; set; }

    [XmlElement("Case")]
    public ActionTaskActionForCaseDefinition Case { get; set; }

    /// <summary>
    /// Only the guide is taken from the environment, and globalAction has no effect on the result.
    /// </summary>
    public override BaseAction CreateAction(ITaskGuideEnvironment env, string recordType, bool globalAction)
    {
        return CreateAction(env.Guide, recordType);
    }

    /// <summary>
    /// Builds the item actions in a fixed order (Dossier, Case, Script, F2Script), skipping absent
    /// children. It then wraps them with this action's title, visibility, description, name,
    /// validations and button text. Example: an element with only Case and F2Script gives a list of
    /// two, with the case action first.
    /// </summary>
    public BaseAction CreateAction(TaskGuideDefinition guide, string recordType)
    {
        var itemActions = new List<ItemAction>();

        if (Dossier != null)
        {
            // Dossier.Create fills in the shared targeting settings. With neither ItemKey nor
            // FindDossierWhere set, it puts the constant expression "true" into FindDossierWhere.
            var relatedItemActionDefinition = Dossier.Create(ItemKey, FindDossierWhere, LockOnFoundDossier, LockOnFoundDossierSpecified);
            if(relatedItemActionDefinition != null)
            {
                try
                {
                    // Resolving the target type for ItemKey can raise ArgumentException. It is
                    // rethrown as ValidationException so the message names the item key and the
                    // action title along with the original reason.
                    itemActions.Add(new ItemAction(relatedItemActionDefinition, guide.GetActionTargetType(ItemKey), cSourceType: ActionSourceType.TaskAction));
                }
                catch(ArgumentException e)
                {
                    throw new ValidationException($"Invalid task referenced by item key '{ItemKey}' in action '{Title}' in an Action task. {e.Message}");
                }
            }
        }

        if(Case != null)
        {
            var caseAction = Case.Create();
            if(caseAction != null)
            {
                // No target type is passed for the case action, so ItemKey plays no part here.
                itemActions.Add(new ItemAction(caseAction, ActionSourceType.TaskAction));
            }
        }

        if (Script != null)
        {
            // Wraps the plain script, including its imports, in a related-item action. The script
            // is thereby aimed at the dossier chosen by the same ItemKey and FindDossierWhere
            // rules as the Dossier child. The "true" default matches the one in Dossier.Create.
            var scriptItemActionDefinition = new RelatedItemActionDefinition()
            {
                ItemKey = this.ItemKey,
                FindDossierWhere = ItemKey is null && FindDossierWhere is null ? "true" : this.FindDossierWhere,
                LockOnFoundDossier = this.LockOnFoundDossier,
                LockOnFoundDossierSpecified = this.LockOnFoundDossierSpecified,
                Script = new ScriptScriptDefinition()
                {
                    Source = Script.Source,
                    IncludePartyDetails = Script.IncludePartyDetails,
                    IncludeIdentityReferences = Script.IncludeIdentityReferences,
                    Imports = Script.Imports
                }
            };
            try
            {
                itemActions.Add(new ItemAction(scriptItemActionDefinition, guide.GetActionTargetType(ItemKey), cSourceType: ActionSourceType.TaskAction));
            }
            catch (ArgumentException e)
            {
                throw new ValidationException($"Invalid task referenced by item key '{ItemKey}' in action '{Title}' in an Action task. {e.Message}");
            }
        }
        if (F2Script != null)
        {
            // Built the same way as for Script, except that an F2Script carries no
            // IncludeIdentityReferences setting.
            var f2ScriptItemActionDefinition = new RelatedItemActionDefinition()
            {
                ItemKey = this.ItemKey,
                FindDossierWhere = ItemKey is null && FindDossierWhere is null ? "true" : this.FindDossierWhere,
                LockOnFoundDossier = this.LockOnFoundDossier,
                LockOnFoundDossierSpecified = this.LockOnFoundDossierSpecified,
                F2Script = new ScriptF2ScriptDefinition()
                {
                    Source = F2Script.Source,
                    IncludePartyDetails = F2Script.IncludePartyDetails,
                    Imports = F2Script.Imports
                }
            };
            try
            {
                itemActions.Add(new ItemAction(f2ScriptItemActionDefinition, guide.GetActionTargetType(ItemKey), cSourceType: ActionSourceType.TaskAction));
            }
            catch (ArgumentException e)
            {
                throw new ValidationException($"Invalid task referenced by item key '{ItemKey}' in action '{Title}' in an Action task. {e.Message}");
            }
        }
        // A missing ExecuteButton gives null button text instead of failing.
        return new ActionTaskAction(Title, Visible, Description, itemActions, Name, this.Validations, recordType, this.ExecuteButton?.Text);
    }

    /// <summary>
    /// Builds the script's related-item definition for Check and GetUsedFieldsInExpressions. Both
    /// call it only after testing Script for null, since it reads Script directly.
    /// </summary>
    private RelatedItemActionDefinition CreateScriptItemAction() =>
        new RelatedItemActionDefinition()
        {
            ItemKey = this.ItemKey,
            FindDossierWhere = this.FindDossierWhere,
            LockOnFoundDossier = this.LockOnFoundDossier,
            LockOnFoundDossierSpecified = this.LockOnFoundDossierSpecified,
            Script = new ScriptScriptDefinition()
            {
                Source = Script.Source,
                IncludePartyDetails = Script.IncludePartyDetails,
                IncludeIdentityReferences = Script.IncludeIdentityReferences
            }
        };

    /// <summary>
    /// The F2Script counterpart of CreateScriptItemAction. It is likewise called only when F2Script
    /// is present.
    /// </summary>
    private RelatedItemActionDefinition CreateF2ScriptItemAction() =>
        new RelatedItemActionDefinition()
        {
            ItemKey = this.ItemKey,
            FindDossierWhere = this.FindDossierWhere,
            LockOnFoundDossier = this.LockOnFoundDossier,
            LockOnFoundDossierSpecified = this.LockOnFoundDossierSpecified,
            F2Script = new ScriptF2ScriptDefinition()
            {
                Source = F2Script.Source,
                IncludePartyDetails = F2Script.IncludePartyDetails,
                Imports = F2Script.Imports
            }
        };

    /// <summary>
    /// Runs the base checks first. Each present child is then checked as the definition type it
    /// becomes at run time, so errors refer to the same shape CreateAction produces. Finally the
    /// script placement rules are enforced.
    /// </summary>
    public override void Check(CheckArgs args)
    {
        base.Check(args);

        if (Dossier != null)
        {
            RelatedItemActionDefinition.Check(Dossier.Create(ItemKey, FindDossierWhere, LockOnFoundDossier, LockOnFoundDossierSpecified), args, null, $"action '{Title}' in {nameof(Dossier)} element in an Action task", true);
        }

        if (Case != null)
        {
            CaseActionDefinition.Check(Case.Create(), args, null, $"action '{Title}' in {nameof(Case)} element in an Action task");
        }

        if (Script != null)
            RelatedItemActionDefinition.Check(CreateScriptItemAction(), args, null, $"action '{Title}' in {nameof(Script)} element in an Action task", true);

        if (F2Script != null)
            RelatedItemActionDefinition.Check(CreateF2ScriptItemAction(), args, null, $"action '{Title}' in {nameof(F2Script)} element in an Action task", true);

        // The six pair tests below cover every pairing of global Script, global F2Script, Case
        // Script and Case F2Script, so together they allow at most one of the four. Each violated
        // pair adds its own error. For example, a global Script, a Case Script and a Case F2Script
        // together give three errors.
        if(Script != null && Case?.Script != null)
            args.Errors.Add(new CheckError($"Action '{Title}' has both a global {nameof(Script)}-tag and a {nameof(Script)}-tag inside the {nameof(Case)}-tag. It's only allowed to have one of them."));

        if (F2Script != null && Case?.F2Script != null)
            args.Errors.Add(new CheckError($"Action '{Title}' has both a global {nameof(F2Script)}-tag and a {nameof(F2Script)}-tag inside the {nameof(Case)}-tag. It's only allowed to have one of them."));

        //BOTH SCRIPT TYPES
        if (Script != null && F2Script != null)
            args.Errors.Add(new CheckError($"Action '{Title}' has both a {nameof(Script)}-tag and {nameof(F2Script)}-tag."));

        if (Case?.Script != null && Case?.F2Script != null)
            args.Errors.Add(new CheckError($"Action '{Title}' has both a {nameof(Script)}-tag and {nameof(F2Script)}-tag inside the {nameof(Case)}-tag."));

        if (Script != null && Case?.F2Script != null)
            args.Errors.Add(new CheckError($"Action '{Title}' has both a global {nameof(Script)}-tag and a {nameof(F2Script)}-tag inside the {nameof(Case)}-tag. It's only allowed to have one of them."));

        if (F2Script != null && Case?.Script != null)
            args.Errors.Add(new CheckError($"Action '{Title}' has both a global {nameof(F2Script)}-tag and a {nameof(Script)}-tag inside the {nameof(Case)}-tag. It's only allowed to have one of them."));
    }

    /// <summary>
    /// Gathers fields from the base action, the Dossier definition and its CreatedCase, the two
    /// top-level scripts, and the two scripts inside Case. The other Case children add nothing
    /// here.
    /// </summary>
    public override void GetUsedFieldsInExpressions(HashSet<IdentifierReference> fields, ITaskGuideEnvironment env)
    {
        base.GetUsedFieldsInExpressions(fields, env);

        if (Dossier != null)
        {
            // Rebuilt with the same targeting settings that CreateAction passes, so the fields
            // counted match what runs.
            var actionDef = Dossier.Create(ItemKey, FindDossierWhere, LockOnFoundDossier, LockOnFoundDossierSpecified);
            actionDef.GetUsedFieldsInExpressions(fields, env);
            // CreatedCase is asked separately for its fields; nothing is added when it is absent.
            Dossier.GetReferencedFields(fields);
        }

        if (Script != null)
        {
            CreateScriptItemAction().GetUsedFieldsInExpressions(fields, env);
        }
        if (F2Script != null)
        {
            CreateF2ScriptItemAction().GetUsedFieldsInExpressions(fields, env);
        }

        // The Case scripts are read straight from the Case child, since Case.Create is not used
        // here.
        if (Case?.Script != null)
            Case.Script.GetUsedFieldsInExpressions(fields, env);

        if (Case?.F2Script != null)
            Case.F2Script.GetUsedFieldsInExpressions(fields, env);
    }
}
