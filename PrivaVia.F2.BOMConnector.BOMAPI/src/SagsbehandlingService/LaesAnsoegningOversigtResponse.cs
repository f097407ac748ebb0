namespace PrivaVia.F2.BOMConnector.BOMAPI.SagsbehandlingService {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="LaesAnsoegningOversigtResponse", WrapperNamespace="urn:oio:Kombit.BygOgMiljoe.Web.Sagsbehandling.Contracts.SagsbehandlingService:" +
        "7.0.0", IsWrapped=true)]
    public partial class LaesAnsoegningOversigtResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="urn:oio:Kombit.BygOgMiljoe.Web.Sagsbehandling.Contracts.SagsbehandlingService:" +
            "7.0.0", Order=0)]
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true)]
        [System.Xml.Serialization.XmlArrayItemAttribute("indsendelseId", IsNullable=false)]
        public string[] LaesAnsoegningOversigtResult;
        
        public LaesAnsoegningOversigtResponse() {
        }
        
        public LaesAnsoegningOversigtResponse(string[] LaesAnsoegningOversigtResult) {
            this.LaesAnsoegningOversigtResult = LaesAnsoegningOversigtResult;
        }
    }
}
