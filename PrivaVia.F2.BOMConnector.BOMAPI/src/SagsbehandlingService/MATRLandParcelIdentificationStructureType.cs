namespace PrivaVia.F2.BOMConnector.BOMAPI.SagsbehandlingService
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://rep.oio.dk/kms.dk/xml/schemas/2008/06/20/")]
    public partial class MATRLandParcelIdentificationStructureType
    {
        
        private string cadastralDistrictNameField;
        
        private string cadastralDistrictIdentifierField;
        
        private string landParcelIdentifierField;
        
        private string commonPropertyUnitIdentifierField;
        
        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://rep.oio.dk/kms.dk/xml/schemas/2005/03/11/", Order=0)]
        public string CadastralDistrictName
        {
            get
            {
                return this.cadastralDistrictNameField;
            }
            set
            {
                this.cadastralDistrictNameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://rep.oio.dk/kms.dk/xml/schemas/2005/03/11/", DataType="nonNegativeInteger", Order=1)]
        public string CadastralDistrictIdentifier
        {
            get
            {
                return this.cadastralDistrictIdentifierField;
            }
            set
            {
                this.cadastralDistrictIdentifierField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://rep.oio.dk/kms.dk/xml/schemas/2005/03/11/", Order=2)]
        public string LandParcelIdentifier
        {
            get
            {
                return this.landParcelIdentifierField;
            }
            set
            {
                this.landParcelIdentifierField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://rep.oio.dk/e-ref.dk/xml/schemas/2008/06/15/", DataType="anyURI", Order=3)]
        public string CommonPropertyUnitIdentifier
        {
            get
            {
                return this.commonPropertyUnitIdentifierField;
            }
            set
            {
                this.commonPropertyUnitIdentifierField = value;
            }
        }
    }
}
