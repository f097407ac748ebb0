namespace PrivaVia.F2.BOMConnector.BOMAPI.SagsbehandlingService {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="BesvarAnsoegningRequest", WrapperNamespace="urn:oio:Kombit.BygOgMiljoe.Web.Sagsbehandling.Contracts.SagsbehandlingService:" +
        "7.0.0", IsWrapped=true)]
    public partial class BesvarAnsoegningRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="urn:oio:kombit:bygogmiljoe:besvarelse:4.0.0", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(Namespace="urn:oio:kombit:bygogmiljoe:besvarelse:4.0.0")]
        public BesvarelseType Besvarelse;
        
        public BesvarAnsoegningRequest() {
        }
        
        public BesvarAnsoegningRequest(BesvarelseType Besvarelse) {
            this.Besvarelse = Besvarelse;
        }
    }
}
