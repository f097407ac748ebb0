/*
 * Resolves the anonymous variable generated for a condition expression. Variables are indexed by
 * the name VarNamer derives from their Value, and a condition is looked up by naming it the same
 * way, so a match depends on both producing the same name. Among the matches, the one for the
 * requested record type is picked, and a null record type means global scope.
 */
using PrivaVia.Product.F2.Common.TaskManagement;
using System;
using System.Collections.Generic;
using System.Linq;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement
{
  using Lookup = ILookup<string, Variable>;

  public class AnonymousVariablesArgs
  {
    private Lookup Lookup { get; set; }
    private VarNamer VarNamer { get; set; }

    public AnonymousVariablesArgs(IEnumerable<Variable> anonymousVariables, VarNamer varNamer)
    {
      this.Lookup = anonymousVariables.ToLookup(v => varNamer.NameAnonymousExpression(v.Value));
      this.VarNamer = varNamer;
    }

    private IEnumerable<Variable> GetAnonymousVariables(string condition)
    {
      var variableName = this.VarNamer.NameAnonymousExpression(condition);
      if (!this.Lookup.Contains(variableName))
        throw new InvalidOperationException($"No anonymous variable for the condition\n{condition}");
      return this.Lookup[variableName];
    }

    public Variable GetAnonymousVariable(string condition, string recordType)
    {
      // Several variables may share one name, one per scope; the first with an equal RecordType
      // wins, and a missing one throws InvalidOperationException.
      var variable = GetAnonymousVariables(condition).FirstOrDefault(v => v.RecordType == recordType);
      if (variable == null)
      {
        var where = recordType == null ? "global scope" : $"record scope '{recordType}'";
        throw new InvalidOperationException($"No anonymous variable in {where} for the condition\n{condition}");
      }
      return variable;
    }
  }
}
