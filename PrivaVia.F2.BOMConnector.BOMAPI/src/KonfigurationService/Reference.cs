namespace PrivaVia.F2.BOMConnector.BOMAPI.KonfigurationService {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="KonfigurationDataTransfer.SagFase", Namespace="http://schemas.datacontract.org/2004/07/Kombit.BygOgMiljoe.Web.Sagsbeh" +
        "andling.Contracts.Konfiguration.Version7")]
    public class KonfigurationDataTransferSagFase {
        
        private string dokumentationsGruppeBeskrivelseField;
        
        private string dokumentationsGruppeTitelField;
        
        private string interntNavnField;
        
        private bool isActiveField;
        
        private string kodeField;
        
        private int prioritetField;
        
        private string visningNavnField;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string DokumentationsGruppeBeskrivelse {
            get {
                return this.dokumentationsGruppeBeskrivelseField;
            }
            set {
                this.dokumentationsGruppeBeskrivelseField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string DokumentationsGruppeTitel {
            get {
                return this.dokumentationsGruppeTitelField;
            }
            set {
                this.dokumentationsGruppeTitelField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string InterntNavn {
            get {
                return this.interntNavnField;
            }
            set {
                this.interntNavnField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool IsActive {
            get {
                return this.isActiveField;
            }
            set {
                this.isActiveField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Kode {
            get {
                return this.kodeField;
            }
            set {
                this.kodeField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int Prioritet {
            get {
                return this.prioritetField;
            }
            set {
                this.prioritetField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string VisningNavn {
            get {
                return this.visningNavnField;
            }
            set {
                this.visningNavnField = value;
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="KonfigurationDataTransfer.SagOmraade", Namespace="http://schemas.datacontract.org/2004/07/Kombit.BygOgMiljoe.Web.Sagsbeh" +
        "andling.Contracts.Konfiguration.Version7")]
    public class KonfigurationDataTransferSagOmraade {
        
        private string interntNavnField;
        
        private bool isActiveField;
        
        private string kodeField;
        
        private string visningNavnField;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string InterntNavn {
            get {
                return this.interntNavnField;
            }
            set {
                this.interntNavnField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool IsActive {
            get {
                return this.isActiveField;
            }
            set {
                this.isActiveField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Kode {
            get {
                return this.kodeField;
            }
            set {
                this.kodeField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string VisningNavn {
            get {
                return this.visningNavnField;
            }
            set {
                this.visningNavnField = value;
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="KonfigurationDataTransfer.SagServiceMaal", Namespace="http://schemas.datacontract.org/2004/07/Kombit.BygOgMiljoe.Web.Sagsbeh" +
        "andling.Contracts.Konfiguration.Version7")]
    public class KonfigurationDataTransferSagServiceMaal {
        
        private string interntNavnField;
        
        private bool isActiveField;
        
        private string kodeField;
        
        private int prioritetField;
        
        private string sagOmraadeKodeField;
        
        private string visningNavnField;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string InterntNavn {
            get {
                return this.interntNavnField;
            }
            set {
                this.interntNavnField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool IsActive {
            get {
                return this.isActiveField;
            }
            set {
                this.isActiveField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Kode {
            get {
                return this.kodeField;
            }
            set {
                this.kodeField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int Prioritet {
            get {
                return this.prioritetField;
            }
            set {
                this.prioritetField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string SagOmraadeKode {
            get {
                return this.sagOmraadeKodeField;
            }
            set {
                this.sagOmraadeKodeField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string VisningNavn {
            get {
                return this.visningNavnField;
            }
            set {
                this.visningNavnField = value;
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="KonfigurationDataTransfer.SagStatusType", Namespace="http://schemas.datacontract.org/2004/07/Kombit.BygOgMiljoe.Web.Sagsbeh" +
        "andling.Contracts.Konfiguration.Version7")]
    public class KonfigurationDataTransferSagStatusType {
        
        private string interntNavnField;
        
        private bool isActiveField;
        
        private string kodeField;
        
        private int prioritetField;
        
        private SagStatusArt statusArtField;
        
        private string visningNavnField;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string InterntNavn {
            get {
                return this.interntNavnField;
            }
            set {
                this.interntNavnField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool IsActive {
            get {
                return this.isActiveField;
            }
            set {
                this.isActiveField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Kode {
            get {
                return this.kodeField;
            }
            set {
                this.kodeField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public int Prioritet {
            get {
                return this.prioritetField;
            }
            set {
                this.prioritetField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public SagStatusArt StatusArt {
            get {
                return this.statusArtField;
            }
            set {
                this.statusArtField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string VisningNavn {
            get {
                return this.visningNavnField;
            }
            set {
                this.visningNavnField = value;
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="WfsAttributes", Namespace="http://schemas.datacontract.org/2004/07/Kombit.BygOgMiljoe.Components.Regler" +
        ".Domain")]
    public class WfsAttributes {
        
        private string geometriField;
        
        private string namespacesField;
        
        private string temaField;
        
        private string urlField;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Geometri {
            get {
                return this.geometriField;
            }
            set {
                this.geometriField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Namespaces {
            get {
                return this.namespacesField;
            }
            set {
                this.namespacesField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Tema {
            get {
                return this.temaField;
            }
            set {
                this.temaField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Url {
            get {
                return this.urlField;
            }
            set {
                this.urlField = value;
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="WmsAttributes", Namespace="http://schemas.datacontract.org/2004/07/Kombit.BygOgMiljoe.Components.Regler" +
        ".Domain")]
    public class WmsAttributes {
        
        private bool infoAlwaysShowField;
        
        private string informationHtmlField;
        
        private bool inlineSignaturField;
        
        private string signaturForklaringUrlField;
        
        private string temaField;
        
        private string urlField;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool InfoAlwaysShow {
            get {
                return this.infoAlwaysShowField;
            }
            set {
                this.infoAlwaysShowField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string InformationHtml {
            get {
                return this.informationHtmlField;
            }
            set {
                this.informationHtmlField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool InlineSignatur {
            get {
                return this.inlineSignaturField;
            }
            set {
                this.inlineSignaturField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string SignaturForklaringUrl {
            get {
                return this.signaturForklaringUrlField;
            }
            set {
                this.signaturForklaringUrlField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Tema {
            get {
                return this.temaField;
            }
            set {
                this.temaField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Url {
            get {
                return this.urlField;
            }
            set {
                this.urlField = value;
            }
        }
    }
}
