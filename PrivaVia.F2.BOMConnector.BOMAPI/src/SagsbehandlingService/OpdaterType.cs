namespace PrivaVia.F2.BOMConnector.BOMAPI.SagsbehandlingService {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:oio:kombit:bygogmiljoe:sagservicemaalopdatering:1.0.0")]
    public partial class OpdaterType {
        
        private string bOMSagIDField;
        
        private string sagServiceMaalKodeField;
        
        [System.Xml.Serialization.XmlElementAttribute(Namespace="urn:oio:kombit:bygogmiljoe:faelles:1.0.0", Order=0)]
        public string BOMSagID {
            get {
                return this.bOMSagIDField;
            }
            set {
                this.bOMSagIDField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public string SagServiceMaalKode {
            get {
                return this.sagServiceMaalKodeField;
            }
            set {
                this.sagServiceMaalKodeField = value;
            }
        }
    }
}
