namespace PrivaVia.F2.BOMConnector.BOMAPI.SagsbehandlingService {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:oio:kombit:bygogmiljoe:besvarelse:4.0.0")]
    public partial class BesvarelseType {
        
        private string besvarelseIDField;
        
        private string bOMSagIDField;
        
        private string titelTekstField;
        
        private System.DateTime brevDatoField;
        
        private BesvarelseTypeAfsender afsenderField;
        
        private BesvarelseTypeSkrivelse skrivelseField;
        
        private BesvarelseTypeMyndighedSagOpdatering myndighedSagOpdateringField;
        
        private BesvarelseTypeSagsbehandlerOpdatering sagsbehandlerOpdateringField;
        
        private BesvarelseTypeSagStatusOpdatering sagStatusOpdateringField;
        
        private BesvarelseTypeRegelKonfigurationOpdatering regelKonfigurationOpdateringField;
        
        private DokumentationKravOpdateringType[] dokumentationKravOpdateringField;
        
        private BesvarelseTypeSagTypeOpdatering sagTypeOpdateringField;
        
        private BesvarelseTypeAnsvarligMyndighedOpdatering ansvarligMyndighedOpdateringField;
        
        [System.Xml.Serialization.XmlElementAttribute(Namespace="urn:oio:kombit:bygogmiljoe:faelles:1.0.0", Order=0)]
        public string BesvarelseID {
            get {
                return this.besvarelseIDField;
            }
            set {
                this.besvarelseIDField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Namespace="urn:oio:kombit:bygogmiljoe:faelles:1.0.0", Order=1)]
        public string BOMSagID {
            get {
                return this.bOMSagIDField;
            }
            set {
                this.bOMSagIDField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public string TitelTekst {
            get {
                return this.titelTekstField;
            }
            set {
                this.titelTekstField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="date", Order=3)]
        public System.DateTime BrevDato {
            get {
                return this.brevDatoField;
            }
            set {
                this.brevDatoField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=4)]
        public BesvarelseTypeAfsender Afsender {
            get {
                return this.afsenderField;
            }
            set {
                this.afsenderField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=5)]
        public BesvarelseTypeSkrivelse Skrivelse {
            get {
                return this.skrivelseField;
            }
            set {
                this.skrivelseField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=6)]
        public BesvarelseTypeMyndighedSagOpdatering MyndighedSagOpdatering {
            get {
                return this.myndighedSagOpdateringField;
            }
            set {
                this.myndighedSagOpdateringField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=7)]
        public BesvarelseTypeSagsbehandlerOpdatering SagsbehandlerOpdatering {
            get {
                return this.sagsbehandlerOpdateringField;
            }
            set {
                this.sagsbehandlerOpdateringField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=8)]
        public BesvarelseTypeSagStatusOpdatering SagStatusOpdatering {
            get {
                return this.sagStatusOpdateringField;
            }
            set {
                this.sagStatusOpdateringField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=9)]
        public BesvarelseTypeRegelKonfigurationOpdatering RegelKonfigurationOpdatering {
            get {
                return this.regelKonfigurationOpdateringField;
            }
            set {
                this.regelKonfigurationOpdateringField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("DokumentationKravOpdatering", Order=10)]
        public DokumentationKravOpdateringType[] DokumentationKravOpdatering {
            get {
                return this.dokumentationKravOpdateringField;
            }
            set {
                this.dokumentationKravOpdateringField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=11)]
        public BesvarelseTypeSagTypeOpdatering SagTypeOpdatering {
            get {
                return this.sagTypeOpdateringField;
            }
            set {
                this.sagTypeOpdateringField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=12)]
        public BesvarelseTypeAnsvarligMyndighedOpdatering AnsvarligMyndighedOpdatering {
            get {
                return this.ansvarligMyndighedOpdateringField;
            }
            set {
                this.ansvarligMyndighedOpdateringField = value;
            }
        }
    }
}
