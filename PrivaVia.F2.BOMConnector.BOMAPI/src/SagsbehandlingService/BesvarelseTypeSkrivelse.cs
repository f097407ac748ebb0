namespace PrivaVia.F2.BOMConnector.BOMAPI.SagsbehandlingService {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="urn:oio:kombit:bygogmiljoe:besvarelse:4.0.0")]
    public partial class BesvarelseTypeSkrivelse {
        
        private DokumentType hovedDokumentField;
        
        private DokumentType[] underDokumentField;
        
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public DokumentType HovedDokument {
            get {
                return this.hovedDokumentField;
            }
            set {
                this.hovedDokumentField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("UnderDokument", Order=1)]
        public DokumentType[] UnderDokument {
            get {
                return this.underDokumentField;
            }
            set {
                this.underDokumentField = value;
            }
        }
    }
}
