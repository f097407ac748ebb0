/*
 * Contract for looking up what an identifier in an extension refers to, optionally within a record
 * type. It also exposes an error handler and a scope stack, whose PushScope and PopScope calls
 * should come in pairs.
 */
using System.Collections.Generic;

using F2ExtensionGenerator.Base.Specification.Types;

namespace F2ExtensionGenerator.Base
{
  public interface IExtensionIdentifierInfo
  {
    ExtensionErrorHandler ErrorHandler { get; }

    bool IsLocalProperty(string id, RecordType recordType = null);
    bool IsLocalVariable(string id, RecordType recordType = null);
    bool IsLayout(string id);
    bool IsExternalValidator(string id);
    bool IsInlineValidator(string id);
    bool IsValidator(string id);
    IEnumerable<string> ValidatorNameOverlap();

    ExtensionIdentifierDeclarations IdentifierScope { get; }

    void PushScope();
    void PopScope();
  }
}
