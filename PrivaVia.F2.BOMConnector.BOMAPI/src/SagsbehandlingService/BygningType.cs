namespace PrivaVia.F2.BOMConnector.BOMAPI.SagsbehandlingService
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:oio:kombit:bygogmiljoe:sagobjekt:1.0.0")]
    public partial class BygningType
    {
        
        private MATRLandParcelIdentificationStructureType mATRLandParcelIdentificationStructureField;
        
        private string bygningIDField;
        
        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://rep.oio.dk/kms.dk/xml/schemas/2008/06/20/", Order=0)]
        public MATRLandParcelIdentificationStructureType MATRLandParcelIdentificationStructure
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
        
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public string BygningID
        {
            get
            {
                return this.bygningIDField;
            }
            set
            {
                this.bygningIDField = value;
            }
        }
    }
}
