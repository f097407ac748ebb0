namespace PrivaVia.F2.BOMConnector.BOMAPI.SagsbehandlingService {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="urn:oio:kombit:bygogmiljoe:besvarelse:4.0.0")]
    public partial class BesvarelseTypeMyndighedSagOpdatering {
        
        private MyndighedSagType myndighedSagField;
        
        [System.Xml.Serialization.XmlElementAttribute(Namespace="urn:oio:kombit:bygogmiljoe:indsendelse:myndighedsag:1.0.0", Order=0)]
        public MyndighedSagType MyndighedSag {
            get {
                return this.myndighedSagField;
            }
            set {
                this.myndighedSagField = value;
            }
        }
    }
}
