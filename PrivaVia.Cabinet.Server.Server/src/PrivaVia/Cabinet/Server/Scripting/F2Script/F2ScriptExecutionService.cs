/*
 * Runs F2 script source end to end. The text is parsed into a syntax tree with positions,
 * converted against identifier declarations built from the type environment, then evaluated by an
 * executor over a layered calculation environment. Execute chains these steps and packs the
 * result: the output value, the f2case and dossier objects read back from the environment, the
 * writable imported cases and the log text, all in a ScriptExecutionResult. Any exception becomes
 * a failed result. GetReferencedIdentifiers walks a converted script separately to report which
 * fields and variables it reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PrivaVia.Collections.List;
using PrivaVia.Cabinet.Server.Scripting.F2Script.TypeConstruction;
using PrivaVia.F2.Scripting.Interface.Assertion;
using PrivaVia.F2.UIRules;
using PrivaVia.F2.UIRules.AST;
using PrivaVia.F2.UIRules.TaskManagement;
using PrivaVia.F2.UIRules.TaskManagement.F2Script.Types;
using PrivaVia.F2.UIRules.TaskManagement.F2Script.Types.TypeConstruction;
using PrivaVia.F2.UIRules.Utility.Calculation.Environment;
using PrivaVia.F2.UIRules.Utility.ExpressionConversion;
using PrivaVia.F2.UIRules.Utility.Scripting;
using PrivaVia.F2.UIRules.Utility.Methods;
using PrivaVia.F2.UIRules.Utility.Types;
using PrivaVia.Product.F2.Common.TaskManagement;
using PrivaVia.F2.UIRules.Utility;
using PrivaVia.Cabinet.Server.Scripting.F2Script.Values;
using PrivaVia.F2.UIRules.TaskManagement.F2Script.Types.Namespaces;
using PrivaVia.Cabinet.Server.Scripting.F2Script.Values.Namespaces;
using PrivaVia.F2.UIRules.Utility.Dependency;
using PrivaVia.Linq;
using PrivaVia.Product.F2.Common.TaskManagement.Fields;
using ConvertedScript = PrivaVia.F2.UIRules.Utility.ExpressionConversion.Script;

namespace PrivaVia.Cabinet.Server.Scripting.F2Script;

public class F2ScriptExecutionService : IScriptExecutionService
{
    /// <summary>
    /// Runs once before the class is first used, so the shared ExtendableTypeFactory.Value is set
    /// to ExtendedTypeFactory before this class converts or executes anything.
    /// </summary>
    static F2ScriptExecutionService()
    {
        ExtendableTypeFactory.Value = new ExtendedTypeFactory();
    }

    /// <summary>
    /// One log per service instance; Execute calls TakeLogContent on the success path and on both
    /// failure paths.
    /// </summary>
    public readonly F2ScriptLog ScriptLog = new F2ScriptLog();

    /// <summary>
    /// Convenience overload with no extra properties and no extra calculation environment.
    /// </summary>
    public ScriptExecutionResult Execute(string source, ScriptEnvironment scriptEnv)
    {
        return Execute(source, scriptEnv, null, null);
    }
    
    /// <param name="source">代码源 / Code source</param>
    /// <param name="scriptEnv">脚本环境 / Script environment</param>
    /// <param name="extraProperties">额外的属性 / Extra properties</param>
    /// <param name="extraCalcEnv">额外的计算环境 / Extra calculation environment</param>
    public ScriptExecutionResult Execute(string source, ScriptEnvironment scriptEnv, IEnumerable<Property> extraProperties, ICalculationEnvironment extraCalcEnv)
    {
        // The same wrapper is used to build the environment, to declare identifiers for conversion
        // and to build the result, so the case objects it creates or looks up during the run come
        // from one place.
        var f2ScriptEnv = new F2ScriptEnvironment(scriptEnv);
        try
        {
            // Built before parsing, so the objects placed under f2case and dossier are the ones
            // read back into the result below.
            var execEnv = CreateF2ScriptExecutionEnvironment(f2ScriptEnv, extraCalcEnv);
            // Order matters: parse to positioned syntax, convert with declarations derived from
            // f2ScriptEnv and extraProperties, then evaluate in execEnv.
            var value = ExecuteScript(ConvertScript(ParseScript(source), f2ScriptEnv, extraProperties), execEnv);
            // Reads the scope values back after the run; dossier is only added when the
            // environment has one, otherwise f2Dossier stays null and the result's Dossier is
            // null.
            execEnv.TryGetValue("f2case", out var f2Case);
            execEnv.TryGetValue("dossier", out var f2Dossier);
            // For ImportedWritableCases, the lambda maps a writable imported case with no script
            // object to null before Choose.
            return new ScriptExecutionResult
            {
                Success = true,
                Output = value,
                Case = f2Case != null ? new F2ScriptCaseResult((F2ScriptCase)f2Case) : null,
                Dossier = f2Dossier != null ? new F2ScriptDossierResult((F2ScriptDossier)f2Dossier) : null,
                ImportedWritableCases = scriptEnv.ImportedCases.AllWritableCases.Choose(c => f2ScriptEnv.CreateOrLookupF2ScriptCase(c) is { } f2ScriptCase ? new F2ScriptCaseResult(f2ScriptCase) : null).ToList(),
                CustomLogOutput = ScriptLog.TakeLogContent()
            };
        }
        catch (Exception e)
        {
            // An assertion failure is recognised only when it is the InnerException of the caught
            // exception; only its own message is then reported, not the outer exception's text.
            if (e.InnerException is ScriptAssertionException assertionException)
                return new ScriptExecutionResult
                {
                    Success = false,
                    Errors = new List<string> { assertionException.Message },
                    CustomLogOutput = ScriptLog.TakeLogContent()
                };

            // Any other exception from parsing, conversion or execution reports its outer Message.
            return new ScriptExecutionResult
            {
                Success = false,
                Errors = new List<string> { e.Message },
                CustomLogOutput = ScriptLog.TakeLogContent()
            };
        }
    }

    /// <summary>
    /// Each call builds a new executor over env and returns the Value of the evaluated script.
    /// </summary>
    public object ExecuteScript(ConvertedScript script, ICalculationEnvironment env) => CreateExecutor(env).Script(script).Value;

    #region Execution Environment

    /// <summary>
    /// Builds the global layer: the assert object and the fixed value namespaces, plus one
    /// namespace entry for each enumeration or set type in guideIdentifiers. Other declared types
    /// add nothing.
    /// </summary>
    public ICalculationEnvironment CreateBaseExecutionEnvironment(IIdentifierDeclarations guideIdentifiers)
    {
        var env = new Dictionary<string, object>
        {
            ["assert"] = new F2ScriptAssert(new PrivaVia.F2.Scripting.Interface.Assertion.ScriptAssertion()),
            ["String"] = new F2ScriptStringNamespaceValue(),
            ["Int"] = new F2ScriptIntNamespaceValue(),
            ["Double"] = new F2ScriptDoubleNamespaceValue(),
            ["Decimal"] = new F2ScriptDecimalNamespaceValue(),
            ["Date"] = new F2ScriptDateNamespaceValue(),
            ["TimeSpan"] = new F2ScriptTimeSpanNamespaceValue(),
            ["Document"] = new F2ScriptDocumentNamespaceValue(),
        };

        // Entries are written by key, so a declared enum or set named, for example, Date replaces
        // the built-in Date namespace, and a later type with the same name replaces an earlier
        // one.
        foreach (var type in guideIdentifiers.Types)
        {
            //Add any enum declaration to execution enviroment as well as known F2 script namespaces
            if (type is EnumerationType eType)
                env[eType.Name] = new F2ScriptEnumNamespaceType(eType);
            else if (type is SetType setType)
                env[setType.Name] = new F2ScriptSetNamespaceType(setType);
        }

        return CalculationEnvironment.CreateStatic(env);
    }

    /// <summary>
    /// Places the per-run scope above the base globals. That scope holds the current case, the
    /// enum, party and party-group helpers, the log, the optional dossier and each global imported
    /// case under its script name.
    /// </summary>
    public ICalculationEnvironment CreateF2ScriptExecutionEnvironment(F2ScriptEnvironment f2ScriptEnvironment, ICalculationEnvironment extraCalcEnv = null)
    {
        var env = CreateBaseExecutionEnvironment(f2ScriptEnvironment.GuideIdentifiers);
        var scope = new Dictionary<string, object>
        {
            ["f2case"] = f2ScriptEnvironment.CreateOrLookupF2ScriptCase(f2ScriptEnvironment.Case),
            ["enum"] = new F2ScriptEnumManagement(f2ScriptEnvironment.Enum),
            ["party"] = new F2ScriptPartyReferenceFactory(f2ScriptEnvironment),
            ["partygroup"] = new F2ScriptPartyGroupReferenceFactory(f2ScriptEnvironment),
            ["Log"] = ScriptLog
        };
        
        //Add dossier if any
        if (f2ScriptEnvironment.Dossier != null)
            scope["dossier"] = F2ScriptDossier.OfScriptDossier(f2ScriptEnvironment.Dossier,
                f2ScriptEnvironment.TypeEnvironment);

        //Import all directly imported cases with their script name
        foreach (var (def, sc) in f2ScriptEnvironment.ImportedCases.GlobalCases)
            scope[def.ScriptName] = f2ScriptEnvironment.CreateOrLookupF2ScriptCase(sc);
        // With extraCalcEnv the layers are extraCalcEnv, then the base globals, then the run
        // scope; without it the base globals are the bottom layer.
        return extraCalcEnv is null
            ? env.PushStaticScope(scope)
            : extraCalcEnv.PushStaticScope(env).PushStaticScope(scope);
    }
    
    #endregion

    #region Script parsing

    /// <summary>
    /// Tells the type environment whether a case and a dossier exist, so the declarations match
    /// what CreateF2ScriptExecutionEnvironment places in scope.
    /// </summary>
    public ConvertedScript ConvertScript(Script<PosInfo> script, F2ScriptEnvironment f2ScriptEnvironment, IEnumerable<Property> extraProperties = null)
    {
        return ConvertScript(f2ScriptEnvironment.TypeEnvironment.CreateScriptIdentifierDeclarations(f2ScriptEnvironment.Case != null, f2ScriptEnvironment.Dossier != null, extraProperties), script);
    }

    public ConvertedScript ConvertScript(IIdentifierDeclarations identifierDeclarations, Script<PosInfo> script)
    {
        return CreateConverter(identifierDeclarations).Script(script);
    }

    public Script<PosInfo> ParseScript(string sourceCode)
    {
        return ScriptParsing.ParseScriptWithPosInfo(sourceCode);
    }

    #endregion
    
    #region Creations
    
    F2ScriptExecutor CreateExecutor(ICalculationEnvironment env)
    {
        return new F2ScriptExecutor(env);
    }

    /// <summary>
    /// Each call builds a new converter with fresh standard method, class type and reference type
    /// repositories; the type converter definition comes from the declarations.
    /// </summary>
    public F2ScriptConverter CreateConverter(IIdentifierDeclarations identifierDeclarations)
    {
        return new F2ScriptConverter(TaskGuideExpressionConversion.TaskGuideExpressionConverterSettings, new ConvertEnvironment(identifierDeclarations, StandardMethods.BuildRepository(), StandardClassTypes.BuildRepository(), new ReferenceTypeRepository(), identifierDeclarations.TypeConverterDefinition, null));
    }

    /// <summary>
    /// Gives the same result as ConvertScript(IIdentifierDeclarations, Script&lt;PosInfo&gt;), with
    /// the arguments in the other order.
    /// </summary>
    public ConvertedScript ConvertScript(Script<PosInfo> ast, IIdentifierDeclarations identifiers)
    {
        return CreateConverter(identifiers).Script(ast);
    }

    #endregion

    #region Identifiers

    /// <summary>
    /// Runs the dependency calculator over the converted script and expands each typed identifier
    /// it finds into the variable and field references it touches.
    /// </summary>
    public IEnumerable<IdentifierReference> GetReferencedIdentifiers(ConvertedScript script)
    {
        var calculator = new F2ScriptDependencyCalculator();
        var ids = calculator.Script(script, default);
        return ids.SelectMany(UsedIdentifiersForTypedIdentifier);
    }

    /// <summary>
    /// One identifier path can yield a variable reference, a field reference, both or neither.
    /// </summary>
    private IEnumerable<IdentifierReference> UsedIdentifiersForTypedIdentifier(TypedIdentifier id)
    {
        return UsedVariablesForTypedIdentifier(id).Concat(UsedFieldsForTypedIdentifier(id));
    }

    /// <summary>
    /// Flattens the identifier path, finds the first segment whose type is F2ScriptVariablesType
    /// and reports the segment right after it as the name. For example, a flattened list [a, v, x]
    /// where v has that type slices from index 1 to [v, x] and reports x.
    /// </summary>
    private IEnumerable<IdentifierReference> UsedVariablesForTypedIdentifier(TypedIdentifier id)
    {
        IReadOnlyList<TypedIdentifier> ids = id.Flatten().ToList();
        // Runtime types are compared exactly, so IndexOf does not match a subclass of
        // F2ScriptVariablesType.
        var idTypes = ids.Select(i => i.Type.GetType()).ToList();

        var fieldDataIndex = idTypes.IndexOf(typeof(F2ScriptVariablesType));
        if (fieldDataIndex < 0) yield break;

        ids = ids.Slice(fieldDataIndex);
        // A variables segment at the end of the path names no member, so nothing is reported.
        if (ids.Count < 2) yield break;
        var variables = (F2ScriptVariablesType)ids[0].Type;
        var fieldName = ids[1].Id;

        // IsImported selects Indirect; otherwise the reference is Direct.
        yield return new IdentifierReference(fieldName, variables.IsImported ? InfoFieldDefinition.ReferenceType.Indirect : InfoFieldDefinition.ReferenceType.Direct);
    }

    /// <summary>
    /// Same scan as UsedVariablesForTypedIdentifier, keyed on F2ScriptFieldDataType; only the first
    /// matching segment in a path counts.
    /// </summary>
    private IEnumerable<IdentifierReference> UsedFieldsForTypedIdentifier(TypedIdentifier id)
    {
        IReadOnlyList<TypedIdentifier> ids = id.Flatten().ToList();
        var idTypes = ids.Select(i => i.Type.GetType()).ToList();

        var fieldDataIndex = idTypes.IndexOf(typeof(F2ScriptFieldDataType));
        if (fieldDataIndex < 0) yield break;

        ids = ids.Slice(fieldDataIndex);
        if (ids.Count < 2) yield break;
        var fieldDataType = (F2ScriptFieldDataType)ids[0].Type;
        var fieldName = ids[1].Id;

        yield return new IdentifierReference(fieldName, fieldDataType.IsImported ? InfoFieldDefinition.ReferenceType.Indirect : InfoFieldDefinition.ReferenceType.Direct);
    }
    #endregion
}
