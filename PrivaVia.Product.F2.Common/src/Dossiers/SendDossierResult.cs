/*
 * Carries the parties without access that a send found. The XmlInclude attributes let
 * XmlSerializer read and write the two requisition result subtypes through this base type.
 */
using PrivaVia.Product.F2.Common.DossierOperations;
using PrivaVia.Product.F2.Common.Requisitions;
using System.Xml.Serialization;

namespace PrivaVia.Product.F2.Common.Dossiers
{
    // Attribute for deserializatio in F2 client
    [XmlInclude(typeof(SendDistributedRequisitionResult))]
    [XmlInclude(typeof(SendIncomingDistributedRequisitionAnswerResult))]
    public class SendDossierResult
    {
        public PartiesWithoutAccessResult PartiesWithoutAccessResult { get; set; }
    }
}
