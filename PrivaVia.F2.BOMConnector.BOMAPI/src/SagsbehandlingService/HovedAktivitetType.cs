namespace PrivaVia.F2.BOMConnector.BOMAPI.SagsbehandlingService
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:oio:kombit:bygogmiljoe:dokumentation:listepunkt:3.0.0")]
    public partial class HovedAktivitetType
    {
        
        private ListepunktType listepunktField;
        
        [System.Xml.Serialization.XmlElementAttribute(Namespace="urn:oio:kombit:bygogmiljoe:mst:listepunkt:3.0.0", Order=0)]
        public ListepunktType Listepunkt
        {
            get
            {
                return this.listepunktField;
            }
            set
            {
                this.listepunktField = value;
            }
        }
    }
}
