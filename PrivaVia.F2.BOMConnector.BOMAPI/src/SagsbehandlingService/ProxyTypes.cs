// The proxy types that the generated Sagsbehandling proxy names, in its style. Types whose
// content no caller reads are empty; enums list only the members that the callers name.
namespace PrivaVia.F2.BOMConnector.BOMAPI.SagsbehandlingService {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="LaesServiceMaalStatistik", WrapperNamespace="urn:oio:Kombit.BygOgMiljoe.Web.Sagsbehandling.Contracts.SagsbehandlingService:" +
        "7.0.0", IsWrapped=true)]
    public partial class LaesServiceMaalStatistikRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="urn:oio:Kombit.BygOgMiljoe.Web.Sagsbehandling.Contracts.SagsbehandlingService:" +
            "7.0.0", Order=0)]
        [System.Xml.Serialization.XmlArrayAttribute(IsNullable=true)]
        public AnsoegningId[] AnsoegningIds;
        
        public LaesServiceMaalStatistikRequest() {
        }
        
        public LaesServiceMaalStatistikRequest(AnsoegningId[] AnsoegningIds) {
            this.AnsoegningIds = AnsoegningIds;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.EditorBrowsableAttribute(System.ComponentModel.EditorBrowsableState.Advanced)]
    [System.ServiceModel.MessageContractAttribute(WrapperName="LaesServiceMaalStatistikResponse", WrapperNamespace="urn:oio:Kombit.BygOgMiljoe.Web.Sagsbehandling.Contracts.SagsbehandlingService:" +
        "7.0.0", IsWrapped=true)]
    public partial class LaesServiceMaalStatistikResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="urn:oio:kombit:bygogmiljoe:serviceMaalStatistikker:1.0.0", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true)]
        public ServiceMaalStatistikkerType ServiceMaalStatistikker;
        
        public LaesServiceMaalStatistikResponse() {
        }
        
        public LaesServiceMaalStatistikResponse(ServiceMaalStatistikkerType ServiceMaalStatistikker) {
            this.ServiceMaalStatistikker = ServiceMaalStatistikker;
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="urn:oio:kombit:bygogmiljoe:dokumentation:3.0.0")]
    public enum ItemsChoiceType {
        
        DigitalSignaturBevis,
        
        FilBilagIndeholderSignering,
        
        HaandsigneretDokument,
    }
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="urn:oio:kombit:bygogmiljoe:sagstatus:1.0.0")]
    public enum SagStatusTypeInitiativPligt {
        
        Ansoeger,
        
        Myndighed,
        
        Ingen,
    }
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="urn:oio:kombit:bygogmiljoe:dokumentation:3.0.0")]
    public enum AbstraktDokumentationTypeFaerdiggrad {
    }
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:oio:kombit:bygogmiljoe:regelkonfiguration:1.0.0")]
    public enum KravStyrkeKodeType {
    }
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:oio:kombit:bygogmiljoe:faelles:1.0.0")]
    public enum KravAktoerKode {
    }
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:oio:kombit:bygogmiljoe:faelles:1.0.0")]
    public enum BehandlingTypeKodeType {
    }
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="urn:oio:kombit:bygogmiljoe:konfliktresultat:1.0.0")]
    public enum KonfliktResultatKonfliktStatusKode {
    }
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="urn:oio:kombit:bygogmiljoe:dokumentation:formular:3.0.0")]
    public partial class Felt {
    }
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="urn:oio:kombit:bygogmiljoe:dokumentation:formular:3.0.0")]
    public partial class TabelRaekke {
    }
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="urn:oio:kombit:bygogmiljoe:dokumentation:formular:3.0.0")]
    public partial class TabelKolonneDefinition {
    }
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:oio:kombit:bygogmiljoe:faelles:1.0.0")]
    public partial class LokalUdvidelseType {
    }
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://rep.oio.dk/bbr.dk/xml/schemas/2005/12/15/")]
    public partial class RealPropertyStructureType {
    }
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://rep.oio.dk/bbr.dk/xml/schemas/2006/09/30/")]
    public partial class GeographicPointLocationType {
    }
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://rep.oio.dk/xkom.dk/xml/schemas/2006/01/06/")]
    public partial class AddressSpecificType {
    }
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://rep.oio.dk/xkom.dk/xml/schemas/2006/01/06/")]
    public partial class AddressPostalType {
    }
}
