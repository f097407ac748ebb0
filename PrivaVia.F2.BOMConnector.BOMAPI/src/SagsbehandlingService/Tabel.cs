namespace PrivaVia.F2.BOMConnector.BOMAPI.SagsbehandlingService
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:oio:kombit:bygogmiljoe:dokumentation:formular:3.0.0")]
    public partial class Tabel
    {
        
        private TabelKolonneDefinition[] kolonneDefinitionerField;
        
        private TabelRaekke[] raekkerField;
        
        private string idField;
        
        private string visningNavnField;
        
        [System.Xml.Serialization.XmlArrayAttribute(Order=0)]
        [System.Xml.Serialization.XmlArrayItemAttribute("KolonneDefinition", IsNullable=false)]
        public TabelKolonneDefinition[] KolonneDefinitioner
        {
            get
            {
                return this.kolonneDefinitionerField;
            }
            set
            {
                this.kolonneDefinitionerField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayAttribute(Order=1)]
        [System.Xml.Serialization.XmlArrayItemAttribute("Raekke", IsNullable=false)]
        public TabelRaekke[] Raekker
        {
            get
            {
                return this.raekkerField;
            }
            set
            {
                this.raekkerField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string id
        {
            get
            {
                return this.idField;
            }
            set
            {
                this.idField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string visningNavn
        {
            get
            {
                return this.visningNavnField;
            }
            set
            {
                this.visningNavnField = value;
            }
        }
    }
}
