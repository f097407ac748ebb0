namespace PrivaVia.F2.BOMConnector.BOMAPI.SagsbehandlingService {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetSecurityTokenResponse", WrapperNamespace="urn:oio:Kombit.BygOgMiljoe.Web.Sagsbehandling.Contracts.SagsbehandlingService:" +
        "7.0.0", IsWrapped=true)]
    public partial class GetSecurityTokenResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="urn:oio:Kombit.BygOgMiljoe.Web.Sagsbehandling.Contracts.SagsbehandlingService:" +
            "7.0.0", Order=0)]
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true)]
        public FederationTokenPart[] GetSecurityTokenResult;
        
        public GetSecurityTokenResponse() {
        }
        
        public GetSecurityTokenResponse(FederationTokenPart[] GetSecurityTokenResult) {
            this.GetSecurityTokenResult = GetSecurityTokenResult;
        }
    }
}
