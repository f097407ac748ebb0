namespace PrivaVia.F2.BOMConnector.BOMAPI.SagsbehandlingService
{
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:oio:kombit:bygogmiljoe:mst:vilkaar:3.0.0")]
    public partial class TabelType
    {
        
        private string noegleField;
        
        private int versionField;
        
        private string tabelNavnField;
        
        private int antalKolonnerField;
        
        private string tabelBeskrivelseField;
        
        private string[] headerField;
        
        private string[] tabelRaekkeIndholdField;
        
        private string tabelNoteField;
        
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public string Noegle
        {
            get
            {
                return this.noegleField;
            }
            set
            {
                this.noegleField = value;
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
        public string TabelNavn
        {
            get
            {
                return this.tabelNavnField;
            }
            set
            {
                this.tabelNavnField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=3)]
        public int AntalKolonner
        {
            get
            {
                return this.antalKolonnerField;
            }
            set
            {
                this.antalKolonnerField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=4)]
        public string TabelBeskrivelse
        {
            get
            {
                return this.tabelBeskrivelseField;
            }
            set
            {
                this.tabelBeskrivelseField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayAttribute(Order=5)]
        [System.Xml.Serialization.XmlArrayItemAttribute("Celle", IsNullable=false)]
        public string[] Header
        {
            get
            {
                return this.headerField;
            }
            set
            {
                this.headerField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayAttribute(Order=6)]
        [System.Xml.Serialization.XmlArrayItemAttribute("Celle", typeof(string), IsNullable=false)]
        public string[] TabelRaekkeIndhold
        {
            get
            {
                return this.tabelRaekkeIndholdField;
            }
            set
            {
                this.tabelRaekkeIndholdField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=7)]
        public string TabelNote
        {
            get
            {
                return this.tabelNoteField;
            }
            set
            {
                this.tabelNoteField = value;
            }
        }
    }
}
