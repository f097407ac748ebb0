namespace F2ExtensionGenerator.Base.Definitions.MyCases.Layout
{
  /// <summary>
  /// An element that can be the content of a panel or a cell.
  /// </summary>
  public abstract class MyCasesContentBaseDefinition : MyCasesLayoutBaseDefinition
  {
  }
}
