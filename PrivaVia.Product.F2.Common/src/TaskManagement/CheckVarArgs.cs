/*
 * Bundles the inputs for a variable check: expression, namer, variant flag, type, element, record
 * scopes and an error list. All properties are read-only and set once in the constructor.
 */
using System;
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.TaskManagement;

public class CheckVarArgs
{
    public string Expr { get; }
    public Func<string> VarNamer { get; }
    public bool IsVariant { get; }
    public string Type { get; }
    public string Element { get; }
    public IReadOnlyList<string> RecordScopes { get; }
    public List<string> Errors { get; }

    /// <summary>
    /// Without a namer, StandardVarNamer is used, which yields an empty string.
    /// </summary>
    public CheckVarArgs(string expr, bool isVariant, string type, string element, IReadOnlyList<string> recordScopes, List<string> errors)
        : this(expr, varNamer: StandardVarNamer, isVariant, type, element, recordScopes, errors) { }

    public CheckVarArgs(string expr, Func<string> varNamer, bool isVariant, string type, string element,
        IReadOnlyList<string> recordScopes, List<string> errors)
        {
            this.Expr = expr;
            this.VarNamer = varNamer;
            this.IsVariant = isVariant;
            this.Type = type;
            this.Element = element;
            this.RecordScopes = recordScopes;
            // Errors keeps the caller's own list instance, so anything added through it shows up
            // in the caller's list.
            this.Errors = errors;
        }

    public static string StandardVarNamer()
    {
        return "";
    }
}
