namespace PrivaVia.F2.BOMConnector.BOMAPI.SagsbehandlingService {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="urn:oio:kombit:bygogmiljoe:besvarelse:4.0.0")]
    public partial class BesvarelseTypeRegelKonfigurationOpdatering {
        
        private string regelKonfigurationIDField;
        
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public string RegelKonfigurationID {
            get {
                return this.regelKonfigurationIDField;
            }
            set {
                this.regelKonfigurationIDField = value;
            }
        }
    }
}
