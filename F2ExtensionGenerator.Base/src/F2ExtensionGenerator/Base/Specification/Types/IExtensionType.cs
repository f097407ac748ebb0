/*
 * Contract for types that emit their own type definition code.
 */
namespace F2ExtensionGenerator.Base.Specification.Types
{
  public interface IExtensionType
  {
    string CreateTypeDefinitionCode(IExtensionIdentifierInfo identifierInfo, string extensionName);
  }
}
