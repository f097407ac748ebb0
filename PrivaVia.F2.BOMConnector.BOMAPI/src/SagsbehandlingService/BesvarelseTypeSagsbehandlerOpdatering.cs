namespace PrivaVia.F2.BOMConnector.BOMAPI.SagsbehandlingService {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="urn:oio:kombit:bygogmiljoe:besvarelse:4.0.0")]
    public partial class BesvarelseTypeSagsbehandlerOpdatering {
        
        private SagsbehandlerType sagsbehandlerField;
        
        [System.Xml.Serialization.XmlElementAttribute(Namespace="urn:oio:kombit:bygogmiljoe:sagsbehandler:1.0.0", Order=0)]
        public SagsbehandlerType Sagsbehandler {
            get {
                return this.sagsbehandlerField;
            }
            set {
                this.sagsbehandlerField = value;
            }
        }
    }
}
