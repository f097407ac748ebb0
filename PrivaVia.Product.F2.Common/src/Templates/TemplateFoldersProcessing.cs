/*
 * Argument classes for template folder operations: delete, create, move, read, rename, the
 * existence check and subfolder listing. They expose public fields instead of properties. Node ids
 * are nullable in move, read, rename and the existence check, but plain longs in delete and
 * create, where an unset id is 0.
 */
namespace PrivaVia.Product.F2.Common.Templates
{
  public class DeleteTemplateFolderArgs
  {
    public long TemplateFolderNodeId;
  }
  public class CreateTemplateFolderArgs
  {
    public long ParentTemplateFolderNodeId;
    public string Name;
  }
  public class MoveTemplateFolderArgs
  {
    public long? SourceNodeId;
    public long? TargetNodeId;
    public string Name;
  }
  public class ReadTemplateFolderArgs
  {
    public long? NodeId;
  }
  public class RenameTemplateFolderArgs
  {
    public long? NodeId;
    public string Name;
  }
  public class TemplateFolderExistsArgs
  {
    public string NewTitle;
    public long? ParentNodeId;
    public TemplateLocation Location;
  }
  public class GetTemplateSubFoldersArgs
  {
    public TemplateLocation ParentLocation;
  }
}
