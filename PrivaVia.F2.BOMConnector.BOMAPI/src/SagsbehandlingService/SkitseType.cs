namespace PrivaVia.F2.BOMConnector.BOMAPI.SagsbehandlingService
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:oio:kombit:bygogmiljoe:sagobjekt:1.0.0")]
    public partial class SkitseType
    {
        
        private string skitseIDField;
        
        private MATRLandParcelIdentificationStructureType[] mATRLandParcelIdentificationStructureField;
        
        private string[] wktTekstField;
        
        private string supplerendeInformationTekstField;
        
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public string SkitseID
        {
            get
            {
                return this.skitseIDField;
            }
            set
            {
                this.skitseIDField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("MATRLandParcelIdentificationStructure", Namespace="http://rep.oio.dk/kms.dk/xml/schemas/2008/06/20/", Order=1)]
        public MATRLandParcelIdentificationStructureType[] MATRLandParcelIdentificationStructure
        {
            get
            {
                return this.mATRLandParcelIdentificationStructureField;
            }
            set
            {
                this.mATRLandParcelIdentificationStructureField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("WktTekst", Order=2)]
        public string[] WktTekst
        {
            get
            {
                return this.wktTekstField;
            }
            set
            {
                this.wktTekstField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=3)]
        public string SupplerendeInformationTekst
        {
            get
            {
                return this.supplerendeInformationTekstField;
            }
            set
            {
                this.supplerendeInformationTekstField = value;
            }
        }
    }
}
