/*
 * Carries a script and its run options into a debug execution and brings the result back. The
 * inputs can be set only by the constructor or a subclass, while Result is publicly settable so
 * the executor can fill it in.
 */
using System.Collections.Generic;
using PrivaVia.F2.UIRules.TaskManagement;
using PrivaVia.Product.F2.Common.TaskManagement;

namespace PrivaVia.Cabinet.Server.Scripting.IronRuby
{
    public class RubyDebugArgs
    {
        public string Script { get; protected set; }
        public ScriptLanguageType Language { get; protected set; }
        public bool IncludeExtendedPartyData { get; protected set; }
        public bool IncludeIdentityReferences { get; protected set; }
        public IReadOnlyList<IScriptImportDefinition> Imports { get; protected set; }
        /// <summary>
        /// The only member meant to change after construction; it stays null until set.
        /// </summary>
        public string Result { get; set; }

        public RubyDebugArgs(string script, ScriptLanguageType language, bool includeExtendedPartyData, bool includeIdentityReferences, IReadOnlyList<IScriptImportDefinition> imports)
        {
            Script = script;
            Language = language;
            IncludeExtendedPartyData = includeExtendedPartyData;
            IncludeIdentityReferences = includeIdentityReferences;
            Imports = imports;
        }
    }
}
