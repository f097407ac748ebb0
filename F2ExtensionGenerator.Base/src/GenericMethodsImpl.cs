/*
 * Turns one method call from a rule expression into source text for two targets: a C# model
 * expression, and a JavaScript expression that calls helpers on an `Actions` object. Each
 * generator class implements `IMethodGenerator` with two methods. Both take the receiver's
 * generated code, its `ExpressionType`, the generated code of each argument, and an `IsInRecord`
 * flag, and they build the result by switching on the receiver's `BaseType` and joining strings.
 * First and Last both route through `FirstLastHelper`, passing only the method name. Arguments are
 * pasted in verbatim, so they must already be valid code in the target language.
 */
using System;
using System.Collections.Generic;
using PrivaVia.F2.UIRules.Utility.Types;
using System.Linq;
using F2ExtensionGenerator.Base.Specification.Actions;

/// <summary>
/// Contains helper for both First and Last method
/// </summary>
public static class FirstLastHelper
{
    /// <summary>
    /// Builds `code.FirstOrDefault(arg)` or `code.LastOrDefault(arg)` by appending "OrDefault" to
    /// the given method name. For example, code "items", method "First" and parameters ["x =&gt;
    /// x.A &gt; 1"] give "items.FirstOrDefault(x =&gt; x.A &gt; 1)". Only the first parameter is
    /// emitted and any further ones are dropped. The receiver type is not checked here.
    /// </summary>
    public static string GetCSharpModelCode(string code, ExpressionType thisType, IReadOnlyList<string> parameters, bool IsInRecord, string method)
    {
        return code 
            + "." 
            + method
            + "OrDefault(" 
                + (parameters.Count == 0 ? "" : parameters.First() ?? "")
            + ")" ;
    }

    /// <summary>
    /// Emits a call to `Actions.ListFirst`/`ListLast`, or to the `...Where` variant when one
    /// predicate is given. The list code is followed by an array literal that names the base type
    /// of each record property, then an optional `recordArgs`. More than one parameter throws.
    /// </summary>
    public static string GetJavaScriptCode(string code, ExpressionType thisType, IReadOnlyList<string> parameters, bool IsInRecord, string method)
    {
        // Precondition: `thisType` must be a `ListType` whose item type is a `RecordType`.
        // Otherwise an `as` cast yields null, and dereferencing it on the next lines throws
        // `NullReferenceException`.
        ListType listType = thisType as ListType; // no need to perform any check, as this method is only valid for collections
        RecordType recordType = listType.ItemType as RecordType; // we know the item type is a record, as if it were not the Where method could not haver been called, and thus First or Last neither
        // Walks the properties in reverse and prepends each quoted type name, so the result keeps
        // declaration order. With properties A:String and B:Integer, the reversed walk sees B
        // first and gives "'Integer', ", then A gives "'String', 'Integer', ". A record with no
        // properties gives "".
        string recordTypes = recordType.Properties.AsEnumerable().Reverse().Aggregate("", (acc, p) => "'" + p.Type.BaseType + "', " + acc);
        // The trailing ", " left by the aggregation sits inside the brackets, e.g. "['String',
        // 'Integer', ]", which a JavaScript array literal accepts.
        string typeArguments = "[" + recordTypes + "]";
        
        // No predicate: for example "Actions.ListFirst(items, ['String', ], recordArgs)" when
        // `IsInRecord` is true. Without the flag, the last argument is omitted.
        if(parameters.Count == 0)
        {
            return "Actions.List" + method + "(" + code + ", " + typeArguments + (IsInRecord ? ", recordArgs" : string.Empty) + ")";
        }
        else if(parameters.Count == 1)
        {
            // One predicate: it is placed after the type array and before the optional
            // `recordArgs`, e.g. "Actions.ListLastWhere(items, ['String', ], pred)".
            return "Actions.List" + method + "Where(" + code + ", " + typeArguments + ", " + parameters.First() + (IsInRecord ? ", recordArgs" : string.Empty) + ")";
        }
        else
        {
            // Two or more parameters have no JavaScript form and fail here at generation time.
            throw new NotImplementedException($"Cannot generate javascript code for the method '{method}' with {parameters.Count} parameters");
        }
    }
}
/// <summary>
/// Generator for `First`: both targets delegate to `FirstLastHelper` with the name "First". The
/// helper forms the C# "FirstOrDefault" call or the JavaScript "ListFirst"/"ListFirstWhere" call.
/// </summary>
public class FirstMethodGenerator : IMethodGenerator
{
    public string GetCSharpModelCode(string code, ExpressionType thisType, IReadOnlyList<string> parameters, bool IsInRecord)
    {
        return FirstLastHelper.GetCSharpModelCode(code, thisType, parameters, IsInRecord, "First");
    }

    public string GetJavaScriptCode(string code, ExpressionType thisType, IReadOnlyList<string> parameters, bool IsInRecord)
    {
        return FirstLastHelper.GetJavaScriptCode(code, thisType, parameters, IsInRecord, "First");
    }
}
/// <summary>
/// Generator for `Last`: mirrors `FirstMethodGenerator` but passes "Last", giving "LastOrDefault"
/// in C# and "ListLast"/"ListLastWhere" in JavaScript.
/// </summary>
public class LastMethodGenerator : IMethodGenerator
{
    public string GetCSharpModelCode(string code, ExpressionType thisType, IReadOnlyList<string> parameters, bool IsInRecord)
    {
        return FirstLastHelper.GetCSharpModelCode(code, thisType, parameters, IsInRecord, "Last");
    }

    public string GetJavaScriptCode(string code, ExpressionType thisType, IReadOnlyList<string> parameters, bool IsInRecord)
    {
        return FirstLastHelper.GetJavaScriptCode(code, thisType, parameters, IsInRecord, "Last");
    }
}

/// <summary>
/// Generator for `Count` on lists and sets. The C# side returns null for other receiver types,
/// while the JavaScript side throws for them.
/// </summary>
public class CountMethodGenerator : IMethodGenerator
{
    public string GetCSharpModelCode(string code, ExpressionType thisType, IReadOnlyList<string> parameters, bool IsInRecord)
    {

        switch (thisType.BaseType)
        {
            // With no argument the list form reads the `Count` property, e.g. "items.Count". With
            // a predicate it emits a method call instead, e.g. "items.Count(x => x.Ok)", and only
            // `parameters[0]` is used.
            case ExpressionType.TypeId.List: return code + ".Count" + (parameters.Count == 0 ? "" : $"({parameters[0]})");
            // A set is counted by its selected items; any parameters are not emitted.
            case ExpressionType.TypeId.Set: return code + ".GetSelectedItems().Count()";
        }

        // Any other receiver type yields null rather than an exception, so the caller must handle
        // a null result.
        return null;

    }

    /// <summary>
    /// The JavaScript count picks one of three helpers by receiver type and parameter count.
    /// `recordArgs` is appended to each when `isInRecord` is set.
    /// </summary>
    public string GetJavaScriptCode(string code, ExpressionType thisType, IReadOnlyList<string> parameters, bool isInRecord)
    {
        switch (thisType.BaseType)
        {
            case ExpressionType.TypeId.List:
                // No parameter maps to `ListLength`; one or more parameters map to
                // `ListCountWhere` with only the first parameter emitted.
                if (parameters.Count == 0)
                    return "Actions.ListLength(" + code + (isInRecord ? ", recordArgs" : string.Empty) + ")";
                else
                    return "Actions.ListCountWhere(" + code + ", " + parameters[0] + (isInRecord ? ", recordArgs" : string.Empty) + ")";
            // The set form ignores any parameters, as the C# side does.
            case ExpressionType.TypeId.Set:
                return "Actions.SetCount(" + code + (isInRecord ? ", recordArgs" : string.Empty) + ")";
        }

        // Reached for every base type other than List and Set.
        throw new NotImplementedException("Cannot generate javascript code for the method 'Count' invoked on expression of type '" + thisType.ToString() + "'");
    }
}
/// <summary>
/// Generator for `Contains`, accepted only on String and Text receivers. It needs at least one
/// parameter, because `parameters[0]` is read without a count check.
/// </summary>
public class ContainsMethodGenerator : IMethodGenerator
{
    public string GetCSharpModelCode(string code, ExpressionType thisType, IReadOnlyList<string> parameters, bool IsInRecord)
    {
        switch (thisType.BaseType)
        {
            case ExpressionType.TypeId.String:
            case ExpressionType.TypeId.Text:
                // Emits an instance call, e.g. "name.Contains(\"x\")", with the argument passed
                // through unchanged.
                return code + ".Contains(" + parameters[0] + ")";
        }

        throw new NotImplementedException("Cannot generate C# code for the method 'Contains' invoked on expression of type '" + thisType.ToString() + "'");
    }

    public string GetJavaScriptCode(string code, ExpressionType thisType, IReadOnlyList<string> parameters, bool IsInRecord)
    {
        switch (thisType.BaseType)
        {
            case ExpressionType.TypeId.String:
            case ExpressionType.TypeId.Text:
                // The JavaScript form takes the receiver as the first argument. No `recordArgs` is
                // added, even when `IsInRecord` is true.
                return "Actions.Contains(" + code + ", " + parameters[0] + ")";
        }

        throw new NotImplementedException("Cannot generate javascript code for the method 'Contains' invoked on expression of type '" + thisType.ToString() + "'");
    }
}
/// <summary>
/// Generator for `StartsWith` on String and Text. Like `Contains`, it requires at least one
/// parameter and emits only the first.
/// </summary>
public class StartsWithMethodGenerator : IMethodGenerator
{
    public string GetCSharpModelCode(string code, ExpressionType thisType, IReadOnlyList<string> parameters, bool IsInRecord)
    {
        switch (thisType.BaseType)
        {
            case ExpressionType.TypeId.String:
            case ExpressionType.TypeId.Text:
                // Produces e.g. "code.StartsWith(\"ab\")"; any further parameters are not emitted.
                return code + ".StartsWith(" + parameters[0] + ")";
        }

        throw new NotImplementedException("Cannot generate C# code for the method 'StartsWith' invoked on expression of type '" + thisType.ToString() + "'");
    }

    public string GetJavaScriptCode(string code, ExpressionType thisType, IReadOnlyList<string> parameters, bool IsInRecord)
    {
        switch (thisType.BaseType)
        {
            case ExpressionType.TypeId.String:
            case ExpressionType.TypeId.Text:
                return "Actions.StartsWith(" + code + ", " + parameters[0] + ")";
        }

        throw new NotImplementedException("Cannot generate javascript code for the method 'StartsWith' invoked on expression of type '" + thisType.ToString() + "'");
    }
}
/// <summary>
/// Generator for `Trim` on String and Text. No parameters are read, so any that are passed are
/// discarded.
/// </summary>
public class TrimMethodGenerator : IMethodGenerator
{
    public string GetCSharpModelCode(string code, ExpressionType thisType, IReadOnlyList<string> parameters, bool IsInRecord)
    {
        switch (thisType.BaseType)
        {
            case ExpressionType.TypeId.String:
            case ExpressionType.TypeId.Text:
                // The result is a parameterless instance call appended to the receiver code.
                return code + ".Trim()";
        }

        throw new NotImplementedException("Cannot generate C# code for the method 'Trim' invoked on expression of type '" + thisType.ToString() + "'");
    }

    public string GetJavaScriptCode(string code, ExpressionType thisType, IReadOnlyList<string> parameters, bool IsInRecord)
    {
        switch (thisType.BaseType)
        {
            case ExpressionType.TypeId.String:
            case ExpressionType.TypeId.Text:
                return "Actions.Trim(" + code + ")";
        }

        throw new NotImplementedException("Cannot generate javascript code for the method 'Trim' invoked on expression of type '" + thisType.ToString() + "'");
    }
}
/// <summary>
/// Generator for `TrimStart` on String and Text; like `Trim`, it ignores all parameters.
/// </summary>
public class TrimStartMethodGenerator : IMethodGenerator
{
    public string GetCSharpModelCode(string code, ExpressionType thisType, IReadOnlyList<string> parameters, bool IsInRecord)
    {
        switch (thisType.BaseType)
        {
            case ExpressionType.TypeId.String:
            case ExpressionType.TypeId.Text:
                return code + ".TrimStart()";
        }

        throw new NotImplementedException("Cannot generate C# code for the method 'TrimStart' invoked on expression of type '" + thisType.ToString() + "'");
    }

    public string GetJavaScriptCode(string code, ExpressionType thisType, IReadOnlyList<string> parameters, bool IsInRecord)
    {
        switch (thisType.BaseType)
        {
            case ExpressionType.TypeId.String:
            case ExpressionType.TypeId.Text:
                return "Actions.TrimStart(" + code + ")";
        }

        throw new NotImplementedException("Cannot generate javascript code for the method 'TrimStart' invoked on expression of type '" + thisType.ToString() + "'");
    }
}
/// <summary>
/// Generator for `TrimEnd` on String and Text; like `Trim`, it ignores all parameters.
/// </summary>
public class TrimEndMethodGenerator : IMethodGenerator
{
    public string GetCSharpModelCode(string code, ExpressionType thisType, IReadOnlyList<string> parameters, bool IsInRecord)
    {
        switch (thisType.BaseType)
        {
            case ExpressionType.TypeId.String:
            case ExpressionType.TypeId.Text:
                return code + ".TrimEnd()";
        }

        throw new NotImplementedException("Cannot generate C# code for the method 'TrimEnd' invoked on expression of type '" + thisType.ToString() + "'");
    }

    public string GetJavaScriptCode(string code, ExpressionType thisType, IReadOnlyList<string> parameters, bool IsInRecord)
    {
        switch (thisType.BaseType)
        {
            case ExpressionType.TypeId.String:
            case ExpressionType.TypeId.Text:
                return "Actions.TrimEnd(" + code + ")";
        }

        throw new NotImplementedException("Cannot generate javascript code for the method 'TrimEnd' invoked on expression of type '" + thisType.ToString() + "'");
    }
}
/// <summary>
/// Generator for `ToUpper` on String and Text. It emits a parameterless call and ignores any
/// parameters.
/// </summary>
public class ToUpperMethodGenerator : IMethodGenerator
{
    public string GetCSharpModelCode(string code, ExpressionType thisType, IReadOnlyList<string> parameters, bool IsInRecord)
    {
        switch (thisType.BaseType)
        {
            case ExpressionType.TypeId.String:
            case ExpressionType.TypeId.Text:
                return code + ".ToUpper()";
        }

        throw new NotImplementedException("Cannot generate C# code for the method 'ToUpper' invoked on expression of type '" + thisType.ToString() + "'");
    }

    public string GetJavaScriptCode(string code, ExpressionType thisType, IReadOnlyList<string> parameters, bool IsInRecord)
    {
        switch (thisType.BaseType)
        {
            case ExpressionType.TypeId.String:
            case ExpressionType.TypeId.Text:
                return "Actions.ToUpper(" + code + ")";
        }

        throw new NotImplementedException("Cannot generate javascript code for the method 'ToUpper' invoked on expression of type '" + thisType.ToString() + "'");
    }
}
/// <summary>
/// Generator for `ToLower` on String and Text. It emits a parameterless call and ignores any
/// parameters.
/// </summary>
public class ToLowerMethodGenerator : IMethodGenerator
{
    public string GetCSharpModelCode(string code, ExpressionType thisType, IReadOnlyList<string> parameters, bool IsInRecord)
    {
        switch (thisType.BaseType)
        {
            case ExpressionType.TypeId.String:
            case ExpressionType.TypeId.Text:
                return code + ".ToLower()";
        }

        // The interpolated `{thisType}` calls `ToString()` on the type, the same text the
        // concatenating messages elsewhere produce.
        throw new NotImplementedException($"Cannot generate C# code for the method 'ToLower' invoked on expression of type '{thisType}'");
    }

    public string GetJavaScriptCode(string code, ExpressionType thisType, IReadOnlyList<string> parameters, bool IsInRecord)
    {
        switch (thisType.BaseType)
        {
            case ExpressionType.TypeId.String:
            case ExpressionType.TypeId.Text:
                return "Actions.ToLower(" + code + ")";
        }

        throw new NotImplementedException($"Cannot generate javascript code for the method 'ToLower' invoked on expression of type '{thisType}'");
    }
}
/// <summary>
/// Generator for `IndexOf` on String and Text, with a search value and an optional start position.
/// </summary>
public class IndexOfMethodGenerator : IMethodGenerator
{
    public string GetCSharpModelCode(string code, ExpressionType thisType, IReadOnlyList<string> parameters, bool IsInRecord)
    {
        switch (thisType.BaseType)
        {
            case ExpressionType.TypeId.String:
            case ExpressionType.TypeId.Text:
                // Exactly one parameter gives the single-argument form. Zero parameters also fall
                // to the else branch, where reading `parameters[0]` throws. Parameters beyond the
                // second are dropped.
                if (parameters.Count == 1)
                {
                    return code + ".IndexOf(" + parameters[0] + ")";
                } else
                {
                    // The start position is wrapped in `System.Convert.ToInt32`, so a non-int
                    // numeric argument still binds to the `(string, int)` overload. For example,
                    // "s.IndexOf(\"a\", System.Convert.ToInt32(n))".
                    return code + ".IndexOf(" + parameters[0] + ", " + "System.Convert.ToInt32(" + parameters[1] + "))";
                }
        }

        throw new NotImplementedException($"Cannot generate C# code for the method 'IndexOf' invoked on expression of type '{thisType}'");
    }

    public string GetJavaScriptCode(string code, ExpressionType thisType, IReadOnlyList<string> parameters, bool IsInRecord)
    {
        switch (thisType.BaseType)
        {
            case ExpressionType.TypeId.String:
            case ExpressionType.TypeId.Text:
                // With at most one parameter, the start position is passed as `null`. With none,
                // `parameters[0]` throws before anything is returned.
                if(parameters.Count <= 1)
                    return "Actions.IndexOf(" + code + ", " + parameters[0] + ", null)";

                // In the JavaScript form the second argument is passed as is, with no integer
                // conversion.
                return "Actions.IndexOf(" + code + ", " + parameters[0] + ", " + parameters[1] + ")";
        }

        throw new NotImplementedException($"Cannot generate javascript code for the method 'IndexOf' invoked on expression of type '{thisType}'");
    }
}
/// <summary>
/// Generator for `Replace` on String and Text. It needs at least two parameters, the old value and
/// the new value, both read by index.
/// </summary>
public class ReplaceMethodGenerator : IMethodGenerator
{
    public string GetCSharpModelCode(string code, ExpressionType thisType, IReadOnlyList<string> parameters, bool IsInRecord)
    {
        switch (thisType.BaseType)
        {
            case ExpressionType.TypeId.String:
            case ExpressionType.TypeId.Text:
                // Produces e.g. "s.Replace(\"a\", \"b\")"; fewer than two parameters makes the
                // indexing throw.
                return code + ".Replace(" + parameters[0] + ", " + parameters[1] + ")";
        }

        throw new NotImplementedException($"Cannot generate C# code for the method 'Replace' invoked on expression of type '{thisType}'");
    }

    public string GetJavaScriptCode(string code, ExpressionType thisType, IReadOnlyList<string> parameters, bool IsInRecord)
    {
        switch (thisType.BaseType)
        {
            case ExpressionType.TypeId.String:
            case ExpressionType.TypeId.Text:
                return "Actions.Replace(" + code + ", " + parameters[0] + ", " + parameters[1] + ")";
        }

        throw new NotImplementedException($"Cannot generate javascript code for the method 'Replace' invoked on expression of type '{thisType}'");
    }
}
/// <summary>
/// Generator for `RegexReplace` on String and Text. Its two parameters are the pattern and the
/// replacement.
/// </summary>
public class RegexReplaceMethodGenerator : IMethodGenerator
{
    public string GetCSharpModelCode(string code, ExpressionType thisType, IReadOnlyList<string> parameters, bool IsInRecord)
    {
        switch (thisType.BaseType)
        {
            case ExpressionType.TypeId.String:
            case ExpressionType.TypeId.Text:
                // Uses the static `Regex.Replace(input, pattern, replacement)` with an unqualified
                // `Regex`. The generated C# therefore compiles only where
                // `System.Text.RegularExpressions` is imported, unlike the fully qualified form in
                // `IsMatch`.
                return "Regex.Replace(" + code + ", " + parameters[0] + ", " + parameters[1] + ")";
        }

        throw new NotImplementedException($"Cannot generate C# code for the method 'RegexReplace' invoked on expression of type '{thisType}'");
    }

    public string GetJavaScriptCode(string code, ExpressionType thisType, IReadOnlyList<string> parameters, bool IsInRecord)
    {
        switch (thisType.BaseType)
        {
            case ExpressionType.TypeId.String:
            case ExpressionType.TypeId.Text:
                // The receiver comes first, then the pattern and replacement code exactly as
                // given.
                return "Actions.RegexReplace(" + code + ", " + parameters[0] + ", " + parameters[1] + ")";
        }

        throw new NotImplementedException($"Cannot generate javascript code for the method 'RegexReplace' invoked on expression of type '{thisType}'");
    }
}
/// <summary>
/// Generator for `Length` on String and Text; parameters are ignored.
/// </summary>
public class LengthMethodGenerator : IMethodGenerator
{
    public string GetCSharpModelCode(string code, ExpressionType thisType, IReadOnlyList<string> parameters, bool IsInRecord)
    {
        switch (thisType.BaseType)
        {
            case ExpressionType.TypeId.String:
            case ExpressionType.TypeId.Text:
                // `Length` is emitted as a property access, without parentheses, unlike the
                // JavaScript helper call.
                return code + ".Length";
        }

        throw new NotImplementedException("Cannot generate C# code for the method 'Length' invoked on expression of type '" + thisType.ToString() + "'");
    }

    public string GetJavaScriptCode(string code, ExpressionType thisType, IReadOnlyList<string> parameters, bool IsInRecord)
    {
        switch (thisType.BaseType)
        {
            case ExpressionType.TypeId.String:
            case ExpressionType.TypeId.Text:
                return "Actions.Length(" + code + ")";
        }

        throw new NotImplementedException("Cannot generate javascript code for the method 'Length' invoked on expression of type '" + thisType.ToString() + "'");
    }
}
/// <summary>
/// Generator for `EndsWith` on String and Text. It reads only `parameters[0]`, which must exist.
/// </summary>
public class EndsWithMethodGenerator : IMethodGenerator
{
    public string GetCSharpModelCode(string code, ExpressionType thisType, IReadOnlyList<string> parameters, bool IsInRecord)
    {
        switch (thisType.BaseType)
        {
            case ExpressionType.TypeId.String:
            case ExpressionType.TypeId.Text:
                return code + ".EndsWith(" + parameters[0] + ")";
        }

        throw new NotImplementedException("Cannot generate C# code for the method 'EndsWith' invoked on expression of type '" + thisType.ToString() + "'");
    }

    public string GetJavaScriptCode(string code, ExpressionType thisType, IReadOnlyList<string> parameters, bool IsInRecord)
    {
        switch (thisType.BaseType)
        {
            case ExpressionType.TypeId.String:
            case ExpressionType.TypeId.Text:
                return "Actions.EndsWith(" + code + ", " + parameters[0] + ")";
        }

        throw new NotImplementedException("Cannot generate javascript code for the method 'EndsWith' invoked on expression of type '" + thisType.ToString() + "'");
    }
}
/// <summary>
/// Generator for `Substring` on String and Text, with a start position and an optional length.
/// </summary>
public class SubstringMethodGenerator : IMethodGenerator
{
    public string GetCSharpModelCode(string code, ExpressionType thisType, IReadOnlyList<string> parameters, bool IsInRecord)
    {
        switch (thisType.BaseType)
        {
            case ExpressionType.TypeId.String:
            case ExpressionType.TypeId.Text:
                // Two or more parameters choose the C# `Substring(start, length)` overload, whose
                // second argument is a length and not an end index. Both are converted with
                // `System.Convert.ToInt32`.
                if (parameters.Count > 1)
                {
                    return code + ".Substring(System.Convert.ToInt32(" + parameters[0] + "),System.Convert.ToInt32(" + parameters[1] + "))";
                } else
                {
                    // One parameter gives `Substring(start)`. Zero parameters reach this branch
                    // too, and indexing `parameters[0]` throws.
                    return code + ".Substring(System.Convert.ToInt32(" + parameters[0] + "))";
                }
        }

        throw new NotImplementedException("Cannot generate C# code for the method 'Substring' invoked on expression of type '" + thisType.ToString() + "'");
    }

    public string GetJavaScriptCode(string code, ExpressionType thisType, IReadOnlyList<string> parameters, bool IsInRecord)
    {
        switch (thisType.BaseType)
        {
            case ExpressionType.TypeId.String:
            case ExpressionType.TypeId.Text:
                // With a single parameter, `null` is passed as the third JavaScript argument. Both
                // arguments are emitted without integer conversion.
                if(parameters.Count <= 1)
                    return "Actions.Substring(" + code + ", " + parameters[0] + ", null)";

                return "Actions.Substring(" + code + ", " + parameters[0] + ", " + parameters[1] + ")";
        }

        throw new NotImplementedException("Cannot generate javascript code for the method 'Substring' invoked on expression of type '" + thisType.ToString() + "'");
    }
}
/// <summary>
/// Generator for `IsMatch` on String and Text. The pattern comes from `parameters[0]` and is tested
/// against the receiver.
/// </summary>
public class IsMatchMethodGenerator : IMethodGenerator
{
    public string GetCSharpModelCode(string code, ExpressionType thisType, IReadOnlyList<string> parameters, bool IsInRecord)
    {
        switch (thisType.BaseType)
        {
            case ExpressionType.TypeId.String:
            case ExpressionType.TypeId.Text:
                string pattern = parameters[0];

                // Emits a fully qualified regex construction. The receiver becomes the `IsMatch`
                // argument, e.g. "(new System.Text.RegularExpressions.Regex(\"^a\").IsMatch(s))".
                // The outer parentheses make the whole expression one operand wherever it is
                // embedded.
                return "(new System.Text.RegularExpressions.Regex(" + pattern + ").IsMatch(" + code + "))";
        }

        throw new NotImplementedException("Cannot generate C# code for the method 'IsMatch' invoked on expression of type '" + thisType.ToString() + "'");
    }

    public string GetJavaScriptCode(string code, ExpressionType thisType, IReadOnlyList<string> parameters, bool IsInRecord)
    {
        switch (thisType.BaseType)
        {
            case ExpressionType.TypeId.String:
            case ExpressionType.TypeId.Text:
                return "Actions.IsMatch(" + code + ", " + parameters[0] + ")";
        }

        throw new NotImplementedException("Cannot generate javascript code for the method 'IsMatch' invoked on expression of type '" + thisType.ToString() + "'");
    }
}
/// <summary>
/// Generator for `Empty`. It supports scalar, list, set and document receivers, mapping each group
/// to a different emptiness check.
/// </summary>
public class EmptyMethodGenerator : IMethodGenerator
{
    public string GetCSharpModelCode(string code, ExpressionType thisType, IReadOnlyList<string> parameterCode, bool IsInRecord)
    {
        // The prefix already contains the trailing dot, so each helper name below is appended
        // directly.
        string utilityClassName = "CSharpExpressionsUtility" + ".";

        switch (thisType.BaseType)
        {
            case ExpressionType.TypeId.String:
            case ExpressionType.TypeId.Text:
            case ExpressionType.TypeId.Integer:
            case ExpressionType.TypeId.Decimal:
            case ExpressionType.TypeId.Bool:
            case ExpressionType.TypeId.Enumeration:
            case ExpressionType.TypeId.Date:
                // All seven scalar kinds, numeric, boolean, enum and date included, share one
                // field-emptiness helper.
                return utilityClassName + "IsNullOrEmptyField" + "(" + code + ")";
            // A list is empty when its `Count` is zero. The comparison is parenthesised so it
            // stays one boolean operand, e.g. "(items.Count == 0)".
            case ExpressionType.TypeId.List: return "(" + code + ".Count == 0)";
            case ExpressionType.TypeId.Set: return utilityClassName + "IsEmptySet" + "(" + code + ")";
            case ExpressionType.TypeId.Document: return utilityClassName + "IsEmptyDocument" + "(" + code + ")";
        }

        // Other receiver types produce null here, while the JavaScript side throws for them.
        return null;
    }

    public string GetJavaScriptCode(string code, ExpressionType thisType, IReadOnlyList<string> parameters, bool isInRecord)
    {
        switch (thisType.BaseType)
        {
            case ExpressionType.TypeId.String:
            case ExpressionType.TypeId.Text:
            case ExpressionType.TypeId.Integer:
            case ExpressionType.TypeId.Decimal:
            case ExpressionType.TypeId.Bool:
            case ExpressionType.TypeId.Enumeration:
            case ExpressionType.TypeId.Date:
                // Every scalar kind, not only strings, maps to `Actions.IsEmptyString`.
                // `recordArgs` is appended when `isInRecord` is set.
                return "Actions.IsEmptyString(" + code + (isInRecord ? ", recordArgs" : string.Empty) + ")";
            case ExpressionType.TypeId.Document:
                return "Actions.IsEmptyDocument(" + code + (isInRecord ? ", recordArgs" : string.Empty) + ")";
            case ExpressionType.TypeId.List:
                // The list check gets no `recordArgs`, unlike the scalar, document and set cases.
                return "Actions.ListEmpty(" + code + ")";
            case ExpressionType.TypeId.Set:
                return "Actions.IsEmptySet(" + code + (isInRecord ? ", recordArgs" : string.Empty) + ")";
        }

        // Reached for every base type not handled above, so only the C# side returns null for such
        // types.
        throw new NotImplementedException("Cannot generate javascript code for the method 'Empty' invoked on expression of type '" + thisType.ToString() + "'");
    }

}
