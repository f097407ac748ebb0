namespace PrivaVia.F2.BOMConnector.BOMAPI.SagsbehandlingService {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="OpdaterSagServiceMaalRequest", WrapperNamespace="urn:oio:Kombit.BygOgMiljoe.Web.Sagsbehandling.Contracts.SagsbehandlingService:7." +
        "0.0", IsWrapped=true)]
    public class OpdaterSagServiceMaalRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="urn:oio:kombit:bygogmiljoe:sagservicemaalopdatering:1.0.0", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(Namespace="urn:oio:kombit:bygogmiljoe:sagservicemaalopdatering:1.0.0")]
        public PrivaVia.F2.BOMConnector.BOMAPI.SagsbehandlingService.OpdaterType Opdater;
        
        public OpdaterSagServiceMaalRequest() {
        }
        
        public OpdaterSagServiceMaalRequest(PrivaVia.F2.BOMConnector.BOMAPI.SagsbehandlingService.OpdaterType Opdater) {
            this.Opdater = Opdater;
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(IsWrapped=false)]
    public class OpdaterSagServiceMaalResponse {
        
        public OpdaterSagServiceMaalResponse() {
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    public class SagsbehandlingServiceClient : System.ServiceModel.ClientBase<PrivaVia.F2.BOMConnector.BOMAPI.SagsbehandlingService.ISagsbehandlingService>, PrivaVia.F2.BOMConnector.BOMAPI.SagsbehandlingService.ISagsbehandlingService {
        
        public enum EndpointConfiguration {
            WSHttpBinding_ISagsbehandlingService,
        }
        
        public SagsbehandlingServiceClient()  : 
                base(SagsbehandlingServiceClient.GetDefaultBinding(), SagsbehandlingServiceClient.GetDefaultEndpointAddress()) {
            this.Endpoint.Name = EndpointConfiguration.WSHttpBinding_ISagsbehandlingService.ToString();
        }
        
        public SagsbehandlingServiceClient(EndpointConfiguration endpointConfiguration)  : 
                base(SagsbehandlingServiceClient.GetBindingForEndpoint(endpointConfiguration), SagsbehandlingServiceClient.GetEndpointAddress(endpointConfiguration)) {
            this.Endpoint.Name = endpointConfiguration.ToString();
        }
        
        public SagsbehandlingServiceClient(EndpointConfiguration endpointConfiguration, string remoteAddress)  : 
                base(SagsbehandlingServiceClient.GetBindingForEndpoint(endpointConfiguration), new System.ServiceModel.EndpointAddress(remoteAddress)) {
            this.Endpoint.Name = endpointConfiguration.ToString();
        }
        
        public SagsbehandlingServiceClient(EndpointConfiguration endpointConfiguration, System.ServiceModel.EndpointAddress remoteAddress)  : 
                base(SagsbehandlingServiceClient.GetBindingForEndpoint(endpointConfiguration), remoteAddress) {
            this.Endpoint.Name = endpointConfiguration.ToString();
        }
        
        public SagsbehandlingServiceClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress) : 
                base(binding, remoteAddress) {
        }
        
[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        PrivaVia.F2.BOMConnector.BOMAPI.SagsbehandlingService.LaesAnsoegningResponse PrivaVia.F2.BOMConnector.BOMAPI.SagsbehandlingService.ISagsbehandlingService.LaesAnsoegning(PrivaVia.F2.BOMConnector.BOMAPI.SagsbehandlingService.LaesAnsoegningRequest request) {
            return base.Channel.LaesAnsoegning(request);
        }
        
        public PrivaVia.F2.BOMConnector.BOMAPI.SagsbehandlingService.IndsendelseType LaesAnsoegning(string AnsoegningId, out PrivaVia.F2.BOMConnector.BOMAPI.SagsbehandlingService.ServiceMaalStatistikType ServiceMaalStatistik) {
            PrivaVia.F2.BOMConnector.BOMAPI.SagsbehandlingService.LaesAnsoegningRequest inValue = new PrivaVia.F2.BOMConnector.BOMAPI.SagsbehandlingService.LaesAnsoegningRequest();
            inValue.AnsoegningId = AnsoegningId;
            PrivaVia.F2.BOMConnector.BOMAPI.SagsbehandlingService.LaesAnsoegningResponse retVal = ((PrivaVia.F2.BOMConnector.BOMAPI.SagsbehandlingService.ISagsbehandlingService)(this)).LaesAnsoegning(inValue);
            ServiceMaalStatistik = retVal.ServiceMaalStatistik;
            return retVal.Indsendelse;
        }
        
        public System.Threading.Tasks.Task<PrivaVia.F2.BOMConnector.BOMAPI.SagsbehandlingService.LaesAnsoegningResponse> LaesAnsoegningAsync(PrivaVia.F2.BOMConnector.BOMAPI.SagsbehandlingService.LaesAnsoegningRequest request) {
            return base.Channel.LaesAnsoegningAsync(request);
        }
        
[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        PrivaVia.F2.BOMConnector.BOMAPI.SagsbehandlingService.LaesServiceMaalStatistikResponse PrivaVia.F2.BOMConnector.BOMAPI.SagsbehandlingService.ISagsbehandlingService.LaesServiceMaalStatistik(PrivaVia.F2.BOMConnector.BOMAPI.SagsbehandlingService.LaesServiceMaalStatistikRequest request) {
            return base.Channel.LaesServiceMaalStatistik(request);
        }
        
        public PrivaVia.F2.BOMConnector.BOMAPI.SagsbehandlingService.ServiceMaalStatistikkerType LaesServiceMaalStatistik(PrivaVia.F2.BOMConnector.BOMAPI.SagsbehandlingService.AnsoegningId[] AnsoegningIds) {
            PrivaVia.F2.BOMConnector.BOMAPI.SagsbehandlingService.LaesServiceMaalStatistikRequest inValue = new PrivaVia.F2.BOMConnector.BOMAPI.SagsbehandlingService.LaesServiceMaalStatistikRequest();
            inValue.AnsoegningIds = AnsoegningIds;
            PrivaVia.F2.BOMConnector.BOMAPI.SagsbehandlingService.LaesServiceMaalStatistikResponse retVal = ((PrivaVia.F2.BOMConnector.BOMAPI.SagsbehandlingService.ISagsbehandlingService)(this)).LaesServiceMaalStatistik(inValue);
            return retVal.ServiceMaalStatistikker;
        }
        
[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<PrivaVia.F2.BOMConnector.BOMAPI.SagsbehandlingService.LaesServiceMaalStatistikResponse> PrivaVia.F2.BOMConnector.BOMAPI.SagsbehandlingService.ISagsbehandlingService.LaesServiceMaalStatistikAsync(PrivaVia.F2.BOMConnector.BOMAPI.SagsbehandlingService.LaesServiceMaalStatistikRequest request) {
            return base.Channel.LaesServiceMaalStatistikAsync(request);
        }
        
        public System.Threading.Tasks.Task<PrivaVia.F2.BOMConnector.BOMAPI.SagsbehandlingService.LaesServiceMaalStatistikResponse> LaesServiceMaalStatistikAsync(PrivaVia.F2.BOMConnector.BOMAPI.SagsbehandlingService.AnsoegningId[] AnsoegningIds) {
            PrivaVia.F2.BOMConnector.BOMAPI.SagsbehandlingService.LaesServiceMaalStatistikRequest inValue = new PrivaVia.F2.BOMConnector.BOMAPI.SagsbehandlingService.LaesServiceMaalStatistikRequest();
            inValue.AnsoegningIds = AnsoegningIds;
            return ((PrivaVia.F2.BOMConnector.BOMAPI.SagsbehandlingService.ISagsbehandlingService)(this)).LaesServiceMaalStatistikAsync(inValue);
        }
        
[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        PrivaVia.F2.BOMConnector.BOMAPI.SagsbehandlingService.LaesAnsoegningOversigtResponse PrivaVia.F2.BOMConnector.BOMAPI.SagsbehandlingService.ISagsbehandlingService.LaesAnsoegningOversigt(PrivaVia.F2.BOMConnector.BOMAPI.SagsbehandlingService.LaesAnsoegningOversigtRequest request) {
            return base.Channel.LaesAnsoegningOversigt(request);
        }
        
        public string[] LaesAnsoegningOversigt(System.DateTime fraDato, System.DateTime tilDato, string kommuneCvr, string[] sagOmraadeKoder, string[] sagTypeKoder) {
            PrivaVia.F2.BOMConnector.BOMAPI.SagsbehandlingService.LaesAnsoegningOversigtRequest inValue = new PrivaVia.F2.BOMConnector.BOMAPI.SagsbehandlingService.LaesAnsoegningOversigtRequest();
            inValue.fraDato = fraDato;
            inValue.tilDato = tilDato;
            inValue.kommuneCvr = kommuneCvr;
            inValue.sagOmraadeKoder = sagOmraadeKoder;
            inValue.sagTypeKoder = sagTypeKoder;
            PrivaVia.F2.BOMConnector.BOMAPI.SagsbehandlingService.LaesAnsoegningOversigtResponse retVal = ((PrivaVia.F2.BOMConnector.BOMAPI.SagsbehandlingService.ISagsbehandlingService)(this)).LaesAnsoegningOversigt(inValue);
            return retVal.LaesAnsoegningOversigtResult;
        }
        
[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<PrivaVia.F2.BOMConnector.BOMAPI.SagsbehandlingService.LaesAnsoegningOversigtResponse> PrivaVia.F2.BOMConnector.BOMAPI.SagsbehandlingService.ISagsbehandlingService.LaesAnsoegningOversigtAsync(PrivaVia.F2.BOMConnector.BOMAPI.SagsbehandlingService.LaesAnsoegningOversigtRequest request) {
            return base.Channel.LaesAnsoegningOversigtAsync(request);
        }
        
        public System.Threading.Tasks.Task<PrivaVia.F2.BOMConnector.BOMAPI.SagsbehandlingService.LaesAnsoegningOversigtResponse> LaesAnsoegningOversigtAsync(System.DateTime fraDato, System.DateTime tilDato, string kommuneCvr, string[] sagOmraadeKoder, string[] sagTypeKoder) {
            PrivaVia.F2.BOMConnector.BOMAPI.SagsbehandlingService.LaesAnsoegningOversigtRequest inValue = new PrivaVia.F2.BOMConnector.BOMAPI.SagsbehandlingService.LaesAnsoegningOversigtRequest();
            inValue.fraDato = fraDato;
            inValue.tilDato = tilDato;
            inValue.kommuneCvr = kommuneCvr;
            inValue.sagOmraadeKoder = sagOmraadeKoder;
            inValue.sagTypeKoder = sagTypeKoder;
            return ((PrivaVia.F2.BOMConnector.BOMAPI.SagsbehandlingService.ISagsbehandlingService)(this)).LaesAnsoegningOversigtAsync(inValue);
        }
        
[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        PrivaVia.F2.BOMConnector.BOMAPI.SagsbehandlingService.BesvarAnsoegningResponse PrivaVia.F2.BOMConnector.BOMAPI.SagsbehandlingService.ISagsbehandlingService.BesvarAnsoegning(PrivaVia.F2.BOMConnector.BOMAPI.SagsbehandlingService.BesvarAnsoegningRequest request) {
            return base.Channel.BesvarAnsoegning(request);
        }
        
        public void BesvarAnsoegning(PrivaVia.F2.BOMConnector.BOMAPI.SagsbehandlingService.BesvarelseType Besvarelse) {
            PrivaVia.F2.BOMConnector.BOMAPI.SagsbehandlingService.BesvarAnsoegningRequest inValue = new PrivaVia.F2.BOMConnector.BOMAPI.SagsbehandlingService.BesvarAnsoegningRequest();
            inValue.Besvarelse = Besvarelse;
            PrivaVia.F2.BOMConnector.BOMAPI.SagsbehandlingService.BesvarAnsoegningResponse retVal = ((PrivaVia.F2.BOMConnector.BOMAPI.SagsbehandlingService.ISagsbehandlingService)(this)).BesvarAnsoegning(inValue);
        }
        
[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<PrivaVia.F2.BOMConnector.BOMAPI.SagsbehandlingService.BesvarAnsoegningResponse> PrivaVia.F2.BOMConnector.BOMAPI.SagsbehandlingService.ISagsbehandlingService.BesvarAnsoegningAsync(PrivaVia.F2.BOMConnector.BOMAPI.SagsbehandlingService.BesvarAnsoegningRequest request) {
            return base.Channel.BesvarAnsoegningAsync(request);
        }
        
        public System.Threading.Tasks.Task<PrivaVia.F2.BOMConnector.BOMAPI.SagsbehandlingService.BesvarAnsoegningResponse> BesvarAnsoegningAsync(PrivaVia.F2.BOMConnector.BOMAPI.SagsbehandlingService.BesvarelseType Besvarelse) {
            PrivaVia.F2.BOMConnector.BOMAPI.SagsbehandlingService.BesvarAnsoegningRequest inValue = new PrivaVia.F2.BOMConnector.BOMAPI.SagsbehandlingService.BesvarAnsoegningRequest();
            inValue.Besvarelse = Besvarelse;
            return ((PrivaVia.F2.BOMConnector.BOMAPI.SagsbehandlingService.ISagsbehandlingService)(this)).BesvarAnsoegningAsync(inValue);
        }
        
[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        PrivaVia.F2.BOMConnector.BOMAPI.SagsbehandlingService.GetSecurityTokenResponse PrivaVia.F2.BOMConnector.BOMAPI.SagsbehandlingService.ISagsbehandlingService.GetSecurityToken(PrivaVia.F2.BOMConnector.BOMAPI.SagsbehandlingService.GetSecurityTokenRequest request) {
            return base.Channel.GetSecurityToken(request);
        }
        
        public PrivaVia.F2.BOMConnector.BOMAPI.SagsbehandlingService.FederationTokenPart[] GetSecurityToken() {
            PrivaVia.F2.BOMConnector.BOMAPI.SagsbehandlingService.GetSecurityTokenRequest inValue = new PrivaVia.F2.BOMConnector.BOMAPI.SagsbehandlingService.GetSecurityTokenRequest();
            PrivaVia.F2.BOMConnector.BOMAPI.SagsbehandlingService.GetSecurityTokenResponse retVal = ((PrivaVia.F2.BOMConnector.BOMAPI.SagsbehandlingService.ISagsbehandlingService)(this)).GetSecurityToken(inValue);
            return retVal.GetSecurityTokenResult;
        }
        
[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<PrivaVia.F2.BOMConnector.BOMAPI.SagsbehandlingService.GetSecurityTokenResponse> PrivaVia.F2.BOMConnector.BOMAPI.SagsbehandlingService.ISagsbehandlingService.GetSecurityTokenAsync(PrivaVia.F2.BOMConnector.BOMAPI.SagsbehandlingService.GetSecurityTokenRequest request) {
            return base.Channel.GetSecurityTokenAsync(request);
        }
        
        public System.Threading.Tasks.Task<PrivaVia.F2.BOMConnector.BOMAPI.SagsbehandlingService.GetSecurityTokenResponse> GetSecurityTokenAsync() {
            PrivaVia.F2.BOMConnector.BOMAPI.SagsbehandlingService.GetSecurityTokenRequest inValue = new PrivaVia.F2.BOMConnector.BOMAPI.SagsbehandlingService.GetSecurityTokenRequest();
            return ((PrivaVia.F2.BOMConnector.BOMAPI.SagsbehandlingService.ISagsbehandlingService)(this)).GetSecurityTokenAsync(inValue);
        }
        
[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        PrivaVia.F2.BOMConnector.BOMAPI.SagsbehandlingService.OpdaterSagServiceMaalResponse PrivaVia.F2.BOMConnector.BOMAPI.SagsbehandlingService.ISagsbehandlingService.OpdaterSagServiceMaal(PrivaVia.F2.BOMConnector.BOMAPI.SagsbehandlingService.OpdaterSagServiceMaalRequest request) {
            return base.Channel.OpdaterSagServiceMaal(request);
        }
        
        public void OpdaterSagServiceMaal(PrivaVia.F2.BOMConnector.BOMAPI.SagsbehandlingService.OpdaterType Opdater) {
            PrivaVia.F2.BOMConnector.BOMAPI.SagsbehandlingService.OpdaterSagServiceMaalRequest inValue = new PrivaVia.F2.BOMConnector.BOMAPI.SagsbehandlingService.OpdaterSagServiceMaalRequest();
            inValue.Opdater = Opdater;
            PrivaVia.F2.BOMConnector.BOMAPI.SagsbehandlingService.OpdaterSagServiceMaalResponse retVal = ((PrivaVia.F2.BOMConnector.BOMAPI.SagsbehandlingService.ISagsbehandlingService)(this)).OpdaterSagServiceMaal(inValue);
        }
        
[System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
        System.Threading.Tasks.Task<PrivaVia.F2.BOMConnector.BOMAPI.SagsbehandlingService.OpdaterSagServiceMaalResponse> PrivaVia.F2.BOMConnector.BOMAPI.SagsbehandlingService.ISagsbehandlingService.OpdaterSagServiceMaalAsync(PrivaVia.F2.BOMConnector.BOMAPI.SagsbehandlingService.OpdaterSagServiceMaalRequest request) {
            return base.Channel.OpdaterSagServiceMaalAsync(request);
        }
        
        public System.Threading.Tasks.Task<PrivaVia.F2.BOMConnector.BOMAPI.SagsbehandlingService.OpdaterSagServiceMaalResponse> OpdaterSagServiceMaalAsync(PrivaVia.F2.BOMConnector.BOMAPI.SagsbehandlingService.OpdaterType Opdater) {
            PrivaVia.F2.BOMConnector.BOMAPI.SagsbehandlingService.OpdaterSagServiceMaalRequest inValue = new PrivaVia.F2.BOMConnector.BOMAPI.SagsbehandlingService.OpdaterSagServiceMaalRequest();
            inValue.Opdater = Opdater;
            return ((PrivaVia.F2.BOMConnector.BOMAPI.SagsbehandlingService.ISagsbehandlingService)(this)).OpdaterSagServiceMaalAsync(inValue);
        }
        
        public virtual System.Threading.Tasks.Task OpenAsync() {
            return System.Threading.Tasks.Task.Factory.FromAsync(((System.ServiceModel.ICommunicationObject)(this)).BeginOpen(null, null), new System.Action<System.IAsyncResult>(((System.ServiceModel.ICommunicationObject)(this)).EndOpen));
        }
        
        private static System.ServiceModel.Channels.Binding GetBindingForEndpoint(EndpointConfiguration endpointConfiguration) {
            if ((endpointConfiguration == EndpointConfiguration.WSHttpBinding_ISagsbehandlingService)) {
                System.ServiceModel.WSHttpBinding result = new System.ServiceModel.WSHttpBinding();
                result.ReaderQuotas = System.Xml.XmlDictionaryReaderQuotas.Max;
                result.MaxReceivedMessageSize = 2147483647;
                result.AllowCookies = true;
                result.Security.Mode = System.ServiceModel.SecurityMode.Transport;
                result.Security.Transport.ClientCredentialType = System.ServiceModel.HttpClientCredentialType.Certificate;
                return result;
            }
            throw new System.InvalidOperationException(string.Format("Could not find endpoint with name \'{0}\'.", endpointConfiguration));
        }
        
        private static System.ServiceModel.EndpointAddress GetEndpointAddress(EndpointConfiguration endpointConfiguration) {
            if ((endpointConfiguration == EndpointConfiguration.WSHttpBinding_ISagsbehandlingService)) {
                return new System.ServiceModel.EndpointAddress("https://service.bygogmiljoe.dk/SagsbehandlingV7.svc");
            }
            throw new System.InvalidOperationException(string.Format("Could not find endpoint with name \'{0}\'.", endpointConfiguration));
        }
        
        private static System.ServiceModel.Channels.Binding GetDefaultBinding() {
            return SagsbehandlingServiceClient.GetBindingForEndpoint(EndpointConfiguration.WSHttpBinding_ISagsbehandlingService);
        }
        
        private static System.ServiceModel.EndpointAddress GetDefaultEndpointAddress() {
            return SagsbehandlingServiceClient.GetEndpointAddress(EndpointConfiguration.WSHttpBinding_ISagsbehandlingService);
        }
    }
}
