using PrivaVia.F2.UIRules.Utility.Types;

namespace F2ExtensionGenerator.Base.Specification.Properties
{
    /// <summary>
    /// An uploaded document; MultipleFilesMax is 1 for a single file and -1 for no limit.
    /// </summary>
    public class DocumentProperty : Property
    {
        public int MultipleFilesMax { get; set; } = 1;
        public string MultipleFilesInfoText { get; set; }
        public bool MultipleFilesHideInfo { get; set; }

        public DocumentProperty(IExtensionIdentifierInfo identifierInfo, string name, string title, string recordName)
            : base(identifierInfo, name, title, ExpressionType.DocumentType, "Document", null, recordName, false)
        {
        }
    }
}
