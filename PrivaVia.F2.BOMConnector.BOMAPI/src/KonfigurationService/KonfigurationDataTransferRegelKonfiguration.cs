namespace PrivaVia.F2.BOMConnector.BOMAPI.KonfigurationService {
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="KonfigurationDataTransfer.RegelKonfiguration", Namespace="http://schemas.datacontract.org/2004/07/Kombit.BygOgMiljoe.Web.Sagsbehandling.C" +
        "ontracts.Konfiguration.Version7")]
    public class KonfigurationDataTransferRegelKonfiguration {
        
        private KonfigurationDataTransferAktivitetType[] AktivitetTyperField;
        
        private KonfigurationDataTransferBetingelse[] BetingelserField;
        
        private KonfigurationDataTransferDokumentationType[] DokumentationTyperField;
        
        private System.Guid IdField;
        
        private KonfigurationDataTransferKonfliktType[] KonfliktTyperField;
        
        private string NavnField;
        
        private System.Nullable<System.DateTime> PublishedAtField;
        
        private KonfigurationDataTransferSagType[] SagTyperField;
        
        private PrivaVia.F2.BOMConnector.BOMAPI.KonfigurationService.RegelKonfigurationStatus StatusField;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public PrivaVia.F2.BOMConnector.BOMAPI.KonfigurationService.KonfigurationDataTransferAktivitetType[] AktivitetTyper {
            get {
                return this.AktivitetTyperField;
            }
            set {
                this.AktivitetTyperField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public PrivaVia.F2.BOMConnector.BOMAPI.KonfigurationService.KonfigurationDataTransferBetingelse[] Betingelser {
            get {
                return this.BetingelserField;
            }
            set {
                this.BetingelserField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public PrivaVia.F2.BOMConnector.BOMAPI.KonfigurationService.KonfigurationDataTransferDokumentationType[] DokumentationTyper {
            get {
                return this.DokumentationTyperField;
            }
            set {
                this.DokumentationTyperField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Guid Id {
            get {
                return this.IdField;
            }
            set {
                this.IdField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public PrivaVia.F2.BOMConnector.BOMAPI.KonfigurationService.KonfigurationDataTransferKonfliktType[] KonfliktTyper {
            get {
                return this.KonfliktTyperField;
            }
            set {
                this.KonfliktTyperField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string Navn {
            get {
                return this.NavnField;
            }
            set {
                this.NavnField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Nullable<System.DateTime> PublishedAt {
            get {
                return this.PublishedAtField;
            }
            set {
                this.PublishedAtField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public PrivaVia.F2.BOMConnector.BOMAPI.KonfigurationService.KonfigurationDataTransferSagType[] SagTyper {
            get {
                return this.SagTyperField;
            }
            set {
                this.SagTyperField = value;
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public PrivaVia.F2.BOMConnector.BOMAPI.KonfigurationService.RegelKonfigurationStatus Status {
            get {
                return this.StatusField;
            }
            set {
                this.StatusField = value;
            }
        }
    }
}
