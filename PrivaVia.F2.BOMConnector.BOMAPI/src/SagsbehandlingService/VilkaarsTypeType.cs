namespace PrivaVia.F2.BOMConnector.BOMAPI.SagsbehandlingService
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:oio:kombit:bygogmiljoe:mst:vilkaar:3.0.0")]
    public partial class VilkaarsTypeType
    {
        
        private string kodeField;
        
        private string visningsNavnField;
        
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
        public string VisningsNavn
        {
            get
            {
                return this.visningsNavnField;
            }
            set
            {
                this.visningsNavnField = value;
            }
        }
    }
}
