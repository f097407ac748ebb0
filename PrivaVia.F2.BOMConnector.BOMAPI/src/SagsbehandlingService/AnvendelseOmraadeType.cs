namespace PrivaVia.F2.BOMConnector.BOMAPI.SagsbehandlingService
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:oio:kombit:bygogmiljoe:mst:listepunkt:3.0.0")]
    public partial class AnvendelseOmraadeType
    {
        
        private string kodeField;
        
        private string visningKodeField;
        
        private string visningNavnField;
        
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public string Kode
        {
            get
            {
                return this.kodeField;
            }
            set
            {
                this.kodeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public string VisningKode
        {
            get
            {
                return this.visningKodeField;
            }
            set
            {
                this.visningKodeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public string VisningNavn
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
