/*
 * Member names a script can read on a document reference: its node id, title and file extension.
 */
namespace PrivaVia.F2.UIRules.TaskManagement.F2Script.Shared;

public static class F2ScriptDocumentReferenceMembers
{
    public const string NodeId = "NodeId";
    public const string Title = "Title";
    public const string FileExtension = "FileExtension";
}
