namespace PrivaVia.F2.BOMConnector.BOMAPI.SagsbehandlingService {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:oio:kombit:bygogmiljoe:besvarelse:4.0.0")]
    public partial class DokumentationKravOpdateringType {
        
        private string dokumentationTypeKodeField;
        
        private string faseKodeField;
        
        private string instruktionTekstField;
        
        private KravStyrkeKodeType kravStyrkeKodeField;
        
        [System.Xml.Serialization.XmlElementAttribute(Namespace="urn:oio:kombit:bygogmiljoe:regelkonfiguration:1.0.0", Order=0)]
        public string DokumentationTypeKode {
            get {
                return this.dokumentationTypeKodeField;
            }
            set {
                this.dokumentationTypeKodeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Namespace="urn:oio:kombit:bygogmiljoe:faelles:1.0.0", Order=1)]
        public string FaseKode {
            get {
                return this.faseKodeField;
            }
            set {
                this.faseKodeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public string InstruktionTekst {
            get {
                return this.instruktionTekstField;
            }
            set {
                this.instruktionTekstField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Namespace="urn:oio:kombit:bygogmiljoe:regelkonfiguration:1.0.0", Order=3)]
        public KravStyrkeKodeType KravStyrkeKode {
            get {
                return this.kravStyrkeKodeField;
            }
            set {
                this.kravStyrkeKodeField = value;
            }
        }
    }
}
