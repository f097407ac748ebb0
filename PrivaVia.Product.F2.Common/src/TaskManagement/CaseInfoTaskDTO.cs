/*
 * Task data extended with XAML details and a body layout held as XML.
 */
namespace PrivaVia.Product.F2.Common.TaskManagement
{
    public class CaseInfoTaskDTO : TaskDTO
    {
        public XamlDetails XamlDetails { get; set; }
        public string BodyLayoutXml { get; set; }
    }
}
