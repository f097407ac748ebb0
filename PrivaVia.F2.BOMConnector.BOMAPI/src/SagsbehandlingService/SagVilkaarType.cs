namespace PrivaVia.F2.BOMConnector.BOMAPI.SagsbehandlingService
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:oio:kombit:bygogmiljoe:dokumentation:vilkaar:3.0.0")]
    public partial class SagVilkaarType
    {
        
        private MstVilkaarType mstVilkaarField;
        
        private bool accepteretIndikatorField;
        
        private bool ikkeRelevantIndikatorField;
        
        private string kommentarTekstField;
        
        private string[] filBilagReferenceListeField;
        
        [System.Xml.Serialization.XmlElementAttribute(Namespace="urn:oio:kombit:bygogmiljoe:mst:vilkaar:3.0.0", Order=0)]
        public MstVilkaarType MstVilkaar
        {
            get
            {
                return this.mstVilkaarField;
            }
            set
            {
                this.mstVilkaarField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public bool AccepteretIndikator
        {
            get
            {
                return this.accepteretIndikatorField;
            }
            set
            {
                this.accepteretIndikatorField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public bool IkkeRelevantIndikator
        {
            get
            {
                return this.ikkeRelevantIndikatorField;
            }
            set
            {
                this.ikkeRelevantIndikatorField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=3)]
        public string KommentarTekst
        {
            get
            {
                return this.kommentarTekstField;
            }
            set
            {
                this.kommentarTekstField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayAttribute(Order=4)]
        [System.Xml.Serialization.XmlArrayItemAttribute("FilBilagID", Namespace="urn:oio:kombit:bygogmiljoe:faelles:1.0.0", IsNullable=false)]
        public string[] FilBilagReferenceListe
        {
            get
            {
                return this.filBilagReferenceListeField;
            }
            set
            {
                this.filBilagReferenceListeField = value;
            }
        }
    }
}
