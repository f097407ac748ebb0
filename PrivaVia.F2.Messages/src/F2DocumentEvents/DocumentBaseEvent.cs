/*
 * BaseEvent plus document identity and details. With no constructor of its own, it is built
 * through the implicit parameterless one, and its values are set by property.
 */
namespace PrivaVia.F2.Messages.F2DocumentEvents
{
    public class DocumentBaseEvent : BaseEvent
    {
        public long NodeId { get; set; }
        public long DocumentId { get; set; }
        public string Title { get; set; }
        public string FileExtension { get; set; }
        public string VersionDescription { get; set; }
    }
}
