namespace PrivaVia.F2.BOMConnector.BOMAPI.SagsbehandlingService {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="GetSecurityToken", WrapperNamespace="urn:oio:Kombit.BygOgMiljoe.Web.Sagsbehandling.Contracts.SagsbehandlingService:" +
        "7.0.0", IsWrapped=true)]
    public partial class GetSecurityTokenRequest {
        
        public GetSecurityTokenRequest() {
        }
    }
}
