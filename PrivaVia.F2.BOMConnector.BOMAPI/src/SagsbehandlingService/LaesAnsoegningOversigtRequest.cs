namespace PrivaVia.F2.BOMConnector.BOMAPI.SagsbehandlingService {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="LaesAnsoegningOversigt", WrapperNamespace="urn:oio:Kombit.BygOgMiljoe.Web.Sagsbehandling.Contracts.SagsbehandlingService:" +
        "7.0.0", IsWrapped=true)]
    public partial class LaesAnsoegningOversigtRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="urn:oio:Kombit.BygOgMiljoe.Web.Sagsbehandling.Contracts.SagsbehandlingService:" +
            "7.0.0", Order=0)]
        public System.DateTime fraDato;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="urn:oio:Kombit.BygOgMiljoe.Web.Sagsbehandling.Contracts.SagsbehandlingService:" +
            "7.0.0", Order=1)]
        public System.DateTime tilDato;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="urn:oio:Kombit.BygOgMiljoe.Web.Sagsbehandling.Contracts.SagsbehandlingService:" +
            "7.0.0", Order=2)]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public string kommuneCvr;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="urn:oio:Kombit.BygOgMiljoe.Web.Sagsbehandling.Contracts.SagsbehandlingService:" +
            "7.0.0", Order=3)]
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true)]
        [System.Xml.Serialization.XmlArrayItemAttribute(Namespace="http://schemas.microsoft.com/2003/10/Serialization/Arrays")]
        public string[] sagOmraadeKoder;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="urn:oio:Kombit.BygOgMiljoe.Web.Sagsbehandling.Contracts.SagsbehandlingService:" +
            "7.0.0", Order=4)]
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true)]
        [System.Xml.Serialization.XmlArrayItemAttribute(Namespace="http://schemas.microsoft.com/2003/10/Serialization/Arrays")]
        public string[] sagTypeKoder;
        
        public LaesAnsoegningOversigtRequest() {
        }
        
        public LaesAnsoegningOversigtRequest(System.DateTime fraDato, System.DateTime tilDato, string kommuneCvr, string[] sagOmraadeKoder, string[] sagTypeKoder) {
            this.fraDato = fraDato;
            this.tilDato = tilDato;
            this.kommuneCvr = kommuneCvr;
            this.sagOmraadeKoder = sagOmraadeKoder;
            this.sagTypeKoder = sagTypeKoder;
        }
    }
}
