namespace PrivaVia.F2.BOMConnector.BOMAPI.SagsbehandlingService {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="urn:oio:kombit:bygogmiljoe:besvarelse:4.0.0")]
    public partial class BesvarelseTypeAfsender {
        
        private string myndighedCvrNummerField;
        
        private SagsbehandlerType sagsbehandlerField;
        
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public string MyndighedCvrNummer {
            get {
                return this.myndighedCvrNummerField;
            }
            set {
                this.myndighedCvrNummerField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Namespace="urn:oio:kombit:bygogmiljoe:sagsbehandler:1.0.0", Order=1)]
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
