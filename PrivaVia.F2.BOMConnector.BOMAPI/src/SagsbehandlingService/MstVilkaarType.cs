namespace PrivaVia.F2.BOMConnector.BOMAPI.SagsbehandlingService
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:oio:kombit:bygogmiljoe:mst:vilkaar:3.0.0")]
    public partial class MstVilkaarType
    {
        
        private string vilkaarsIdField;
        
        private int versionField;
        
        private string navnField;
        
        private VilkaarsKategoriType vilkaarsKategoriField;
        
        private VilkaarsTypeType vilkaarsTypeField;
        
        private bool kanRedigeresField;
        
        private bool accepteretSomStandardField;
        
        private string beskrivelseField;
        
        private string noteField;
        
        private string henvisningVilkaarField;
        
        private string henvisningVejledningField;
        
        private string henvisningBREFField;
        
        private string begrundelseField;
        
        private TabelType[] tabelField;
        
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public string VilkaarsId
        {
            get
            {
                return this.vilkaarsIdField;
            }
            set
            {
                this.vilkaarsIdField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public int Version
        {
            get
            {
                return this.versionField;
            }
            set
            {
                this.versionField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public string Navn
        {
            get
            {
                return this.navnField;
            }
            set
            {
                this.navnField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=3)]
        public VilkaarsKategoriType VilkaarsKategori
        {
            get
            {
                return this.vilkaarsKategoriField;
            }
            set
            {
                this.vilkaarsKategoriField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=4)]
        public VilkaarsTypeType VilkaarsType
        {
            get
            {
                return this.vilkaarsTypeField;
            }
            set
            {
                this.vilkaarsTypeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=5)]
        public bool KanRedigeres
        {
            get
            {
                return this.kanRedigeresField;
            }
            set
            {
                this.kanRedigeresField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=6)]
        public bool AccepteretSomStandard
        {
            get
            {
                return this.accepteretSomStandardField;
            }
            set
            {
                this.accepteretSomStandardField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=7)]
        public string Beskrivelse
        {
            get
            {
                return this.beskrivelseField;
            }
            set
            {
                this.beskrivelseField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=8)]
        public string Note
        {
            get
            {
                return this.noteField;
            }
            set
            {
                this.noteField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=9)]
        public string HenvisningVilkaar
        {
            get
            {
                return this.henvisningVilkaarField;
            }
            set
            {
                this.henvisningVilkaarField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=10)]
        public string HenvisningVejledning
        {
            get
            {
                return this.henvisningVejledningField;
            }
            set
            {
                this.henvisningVejledningField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=11)]
        public string HenvisningBREF
        {
            get
            {
                return this.henvisningBREFField;
            }
            set
            {
                this.henvisningBREFField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=12)]
        public string Begrundelse
        {
            get
            {
                return this.begrundelseField;
            }
            set
            {
                this.begrundelseField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("Tabel", Order=13)]
        public TabelType[] Tabel
        {
            get
            {
                return this.tabelField;
            }
            set
            {
                this.tabelField = value;
            }
        }
    }
}
