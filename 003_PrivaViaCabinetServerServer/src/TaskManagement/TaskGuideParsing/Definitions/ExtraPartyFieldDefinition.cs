using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Expressions;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideValidating;
using PrivaVia.Product.F2.Common.PortalRecord;
using PrivaVia.Product.F2.Common.TaskManagement;
using PrivaVia.Product.F2.Common.TaskManagement.Data;
using PrivaVia.Product.F2.Common.TaskManagement.Fields;
using PrivaVia.Product.F2.Common.TaskManagement.Utility;
using PrivaVia.F2.UIRules.Utility;
using PrivaVia.Cabinet.Server.Server.TaskManagement.ErrorHandling;
using PrivaVia.Cabinet.Server.Server.TaskManagement.Query;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideEvaluation;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideEvaluation.SwitchUtil;
using PrivaVia.CabinetData.PortalDataCache;
using PrivaVia.Product.F2.Common.TaskManagement.Query;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Definitions
{
    /// <summary>
    /// Assigns a value to a party field. The XML attribute "Name" maps to PartyField, not to a
    /// property called Name.
    /// </summary>
    public class ExtraPartyFieldDefinition
    {
        [System.Xml.Serialization.XmlAttribute("Name")] public string PartyField { get; set; }
        [System.Xml.Serialization.XmlAttribute("Value")] public string Value { get; set; }
    }



}
