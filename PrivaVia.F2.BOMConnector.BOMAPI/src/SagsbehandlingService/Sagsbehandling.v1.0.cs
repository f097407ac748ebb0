namespace PrivaVia.F2.BOMConnector.BOMAPI.SagsbehandlingService {
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:oio:kombit:bygogmiljoe:serviceMaalStatistik:1.0.0")]
    public partial class ServiceMaalStatistikType {
        
        private string bOMSagIDField;
        
        private ServiceMaalStatistikTypeServiceMaal serviceMaalField;
        
        private ServiceMaalStatistikTypeFritagelsesbegrundelse fritagelsesbegrundelseField;
        
        private ServiceMaalStatistikTypeStatistik statistikField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Namespace="urn:oio:kombit:bygogmiljoe:faelles:1.0.0", Order=0)]
        public string BOMSagID {
            get {
                return this.bOMSagIDField;
            }
            set {
                this.bOMSagIDField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=1)]
        public ServiceMaalStatistikTypeServiceMaal ServiceMaal {
            get {
                return this.serviceMaalField;
            }
            set {
                this.serviceMaalField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=2)]
        public ServiceMaalStatistikTypeFritagelsesbegrundelse Fritagelsesbegrundelse {
            get {
                return this.fritagelsesbegrundelseField;
            }
            set {
                this.fritagelsesbegrundelseField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=3)]
        public ServiceMaalStatistikTypeStatistik Statistik {
            get {
                return this.statistikField;
            }
            set {
                this.statistikField = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="urn:oio:kombit:bygogmiljoe:serviceMaalStatistik:1.0.0")]
    public partial class ServiceMaalStatistikTypeServiceMaal {
        private string kodeField;

        private string dageField;

        private string visningsNavnField;

        private string interntNavnField;

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public string Kode {
            get {
                return this.kodeField;
            }
            set {
                this.kodeField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public string Dage {
            get {
                return this.dageField;
            }
            set {
                this.dageField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public string VisningsNavn {
            get {
                return this.visningsNavnField;
            }
            set {
                this.visningsNavnField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=3)]
        public string InterntNavn {
            get {
                return this.interntNavnField;
            }
            set {
                this.interntNavnField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="urn:oio:kombit:bygogmiljoe:serviceMaalStatistik:1.0.0")]
    public partial class ServiceMaalStatistikTypeFritagelsesbegrundelse {
        private string kodeField;

        private string visningsNavnField;

        private string interntNavnField;

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public string Kode {
            get {
                return this.kodeField;
            }
            set {
                this.kodeField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public string VisningsNavn {
            get {
                return this.visningsNavnField;
            }
            set {
                this.visningsNavnField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public string InterntNavn {
            get {
                return this.interntNavnField;
            }
            set {
                this.interntNavnField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="urn:oio:kombit:bygogmiljoe:serviceMaalStatistik:1.0.0")]
    public partial class ServiceMaalStatistikTypeStatistik {
        
        private int visitationForbrugtDageField;
        
        private bool visitationForbrugtDageFieldSpecified;
        
        private int sagsbehandlingForbrugtDageField;
        
        private bool sagsbehandlingForbrugtDageFieldSpecified;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public int VisitationForbrugtDage {
            get {
                return this.visitationForbrugtDageField;
            }
            set {
                this.visitationForbrugtDageField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool VisitationForbrugtDageSpecified {
            get {
                return this.visitationForbrugtDageFieldSpecified;
            }
            set {
                this.visitationForbrugtDageFieldSpecified = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public int SagsbehandlingForbrugtDage {
            get {
                return this.sagsbehandlingForbrugtDageField;
            }
            set {
                this.sagsbehandlingForbrugtDageField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool SagsbehandlingForbrugtDageSpecified {
            get {
                return this.sagsbehandlingForbrugtDageFieldSpecified;
            }
            set {
                this.sagsbehandlingForbrugtDageFieldSpecified = value;
            }
        }
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:oio:Kombit.BygOgMiljoe.Web.Sagsbehandling.Contracts.FaultTypes:2.0")]
    public partial class SikkerhedFaultType {
        
        private ServiceFaultDetail detailField;
        
        private string faultActorField;
        
        private string faultCodeField;
        
        private string faultStringField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=0)]
        public ServiceFaultDetail Detail {
            get {
                return this.detailField;
            }
            set {
                this.detailField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=1)]
        public string FaultActor {
            get {
                return this.faultActorField;
            }
            set {
                this.faultActorField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=2)]
        public string FaultCode {
            get {
                return this.faultCodeField;
            }
            set {
                this.faultCodeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=3)]
        public string FaultString {
            get {
                return this.faultStringField;
            }
            set {
                this.faultStringField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:oio:Kombit.BygOgMiljoe.Web.Sagsbehandling.Contracts.FaultTypes:2.0")]
    public partial class ServiceFaultDetail {
        
        private string errorCodeField;
        
        private string errorMessageField;
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=0)]
        public string ErrorCode {
            get {
                return this.errorCodeField;
            }
            set {
                this.errorCodeField = value;
            }
        }
        
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=1)]
        public string ErrorMessage {
            get {
                return this.errorMessageField;
            }
            set {
                this.errorMessageField = value;
            }
        }
    }
}
