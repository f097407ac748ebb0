using System.Collections.Generic;
using F2ExtensionGenerator.Base.Definitions.MyCases;
using PrivaVia.ErrorHandling;

namespace F2ExtensionGenerator
{
  /// <summary>
  /// Collects the errors found while the MyCases layout definitions are checked.
  /// </summary>
  public class LayoutCheckArgs
  {
    public List<ValidationException> Errors { get; } = new List<ValidationException>();
    public HashSet<string> UsedQueryElementNames { get; } = new HashSet<string>();
    public CustomQueryDefinition CurrentQuery { get; set; }
  }
}
