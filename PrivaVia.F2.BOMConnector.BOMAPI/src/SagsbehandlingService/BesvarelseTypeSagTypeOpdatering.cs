namespace PrivaVia.F2.BOMConnector.BOMAPI.SagsbehandlingService {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="urn:oio:kombit:bygogmiljoe:besvarelse:4.0.0")]
    public partial class BesvarelseTypeSagTypeOpdatering {
        
        private string sagTypeKodeField;
        
        [System.Xml.Serialization.XmlElementAttribute(Namespace="urn:oio:kombit:bygogmiljoe:regelkonfiguration:1.0.0", Order=0)]
        public string SagTypeKode {
            get {
                return this.sagTypeKodeField;
            }
            set {
                this.sagTypeKodeField = value;
            }
        }
    }
}
