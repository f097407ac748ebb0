/*
 * Task data that adds a type name and content text.
 */
using System.Xml.Serialization;

namespace PrivaVia.Product.F2.Common.TaskManagement
{
    public class ExternalTaskDTO : TaskDTO
    {
        public string? TypeName { get; set; }
        public string? Content { get; set; }
    }
}
