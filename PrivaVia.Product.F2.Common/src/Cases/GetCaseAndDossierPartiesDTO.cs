/*
 * Returns the parties of a case and its dossiers, grouped per case or dossier entry in an
 * XML-serializable dictionary wrapper.
 */
using PrivaVia.Utility;
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.Cases
{
    public class GetCaseAndDossierPartiesDTO
    {
        public XmlSerializableDictionaryWrapper<CaseAndDossierInvolvedParties> CaseAndDossierInvolvedParties { get; set; }
    }

    public class CaseAndDossierInvolvedParties
    {
        public string CaseOrDossierTitle { get; set; }
        public string CaseOrDossierId { get; set; }
        public List<EsdhParty> Parties { get; set; }
        public CaseOrDossier CaseOrDossier { get; set; }
    }
}
