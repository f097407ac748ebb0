namespace PrivaVia.F2.BOMConnector.BOMAPI.SagsbehandlingService {
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:oio:kombit:bygogmiljoe:sag:4.0.0")]
    public partial class DokumentationKravType {
        
        private DokumentationTypeRefType dokumentationTypeRefField;
        
        private KravStyrkeKodeType kravStyrkeKodeField;
        
        private KravAktoerKode kravAktoerKodeField;
        
        private string faseKodeField;
        
        [System.Xml.Serialization.XmlElementAttribute(Namespace="urn:oio:kombit:bygogmiljoe:regelkonfiguration:1.0.0", Order=0)]
        public DokumentationTypeRefType DokumentationTypeRef {
            get {
                return this.dokumentationTypeRefField;
            }
            set {
                this.dokumentationTypeRefField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Namespace="urn:oio:kombit:bygogmiljoe:regelkonfiguration:1.0.0", Order=1)]
        public KravStyrkeKodeType KravStyrkeKode {
            get {
                return this.kravStyrkeKodeField;
            }
            set {
                this.kravStyrkeKodeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Namespace="urn:oio:kombit:bygogmiljoe:faelles:1.0.0", Order=2)]
        public KravAktoerKode KravAktoerKode {
            get {
                return this.kravAktoerKodeField;
            }
            set {
                this.kravAktoerKodeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Namespace="urn:oio:kombit:bygogmiljoe:faelles:1.0.0", Order=3)]
        public string FaseKode {
            get {
                return this.faseKodeField;
            }
            set {
                this.faseKodeField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://rep.oio.dk/bbr.dk/xml/schemas/2006/09/30/")]
    public partial class GeographicCoordinateTupleType {
        
        private decimal geographicEastingMeasureField;
        
        private decimal geographicNorthingMeasureField;
        
        private decimal geographicHeightMeasureField;
        
        private bool geographicHeightMeasureFieldSpecified;
        
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public decimal GeographicEastingMeasure {
            get {
                return this.geographicEastingMeasureField;
            }
            set {
                this.geographicEastingMeasureField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public decimal GeographicNorthingMeasure {
            get {
                return this.geographicNorthingMeasureField;
            }
            set {
                this.geographicNorthingMeasureField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public decimal GeographicHeightMeasure {
            get {
                return this.geographicHeightMeasureField;
            }
            set {
                this.geographicHeightMeasureField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool GeographicHeightMeasureSpecified {
            get {
                return this.geographicHeightMeasureFieldSpecified;
            }
            set {
                this.geographicHeightMeasureFieldSpecified = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:oio:kombit:bygogmiljoe:sagsteder:3.0.0")]
    public partial class Enhed {
        
        private string buildingUnitUniversalIdentifierField;
        
        private RealPropertyStructureType realPropertyStructureField;
        
        private string[] bfeNumreField;
        
        private string buildingIdentifierField;
        
        private string floorIdentifierField;
        
        private string suiteIdentifierField;
        
        private int condominiumRealPropertyIdentifierField;
        
        private bool condominiumRealPropertyIdentifierFieldSpecified;
        
        [System.Xml.Serialization.XmlElementAttribute(Namespace="urn:oio:bbr:1.0.0", DataType="anyURI", Order=0)]
        public string BuildingUnitUniversalIdentifier {
            get {
                return this.buildingUnitUniversalIdentifierField;
            }
            set {
                this.buildingUnitUniversalIdentifierField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://rep.oio.dk/bbr.dk/xml/schemas/2005/12/15/", Order=1)]
        public RealPropertyStructureType RealPropertyStructure {
            get {
                return this.realPropertyStructureField;
            }
            set {
                this.realPropertyStructureField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("BfeNumre", Namespace="urn:oio:kombit:bygogmiljoe:stedoplysninger:7.0.0", Order=2)]
        public string[] BfeNumre {
            get {
                return this.bfeNumreField;
            }
            set {
                this.bfeNumreField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://rep.oio.dk/ebxml/xml/schemas/dkcc/2005/05/09/", Order=3)]
        public string BuildingIdentifier {
            get {
                return this.buildingIdentifierField;
            }
            set {
                this.buildingIdentifierField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://rep.oio.dk/ebxml/xml/schemas/dkcc/2003/02/13/", Order=4)]
        public string FloorIdentifier {
            get {
                return this.floorIdentifierField;
            }
            set {
                this.floorIdentifierField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://rep.oio.dk/ebxml/xml/schemas/dkcc/2003/02/13/", Order=5)]
        public string SuiteIdentifier {
            get {
                return this.suiteIdentifierField;
            }
            set {
                this.suiteIdentifierField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://rep.oio.dk/esr.dk/xml/schemas/2006/04/25/", Order=6)]
        public int CondominiumRealPropertyIdentifier {
            get {
                return this.condominiumRealPropertyIdentifierField;
            }
            set {
                this.condominiumRealPropertyIdentifierField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool CondominiumRealPropertyIdentifierSpecified {
            get {
                return this.condominiumRealPropertyIdentifierFieldSpecified;
            }
            set {
                this.condominiumRealPropertyIdentifierFieldSpecified = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:oio:kombit:bygogmiljoe:sagsteder:3.0.0")]
    public partial class Bygning {
        
        private string buildingUniversalIdentifierField;
        
        private RealPropertyStructureType realPropertyStructureField;
        
        private string[] bfeNumreField;
        
        private string buildingIdentifierField;
        
        [System.Xml.Serialization.XmlElementAttribute(Namespace="urn:oio:bbr:1.0.0", DataType="anyURI", Order=0)]
        public string BuildingUniversalIdentifier {
            get {
                return this.buildingUniversalIdentifierField;
            }
            set {
                this.buildingUniversalIdentifierField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://rep.oio.dk/bbr.dk/xml/schemas/2005/12/15/", Order=1)]
        public RealPropertyStructureType RealPropertyStructure {
            get {
                return this.realPropertyStructureField;
            }
            set {
                this.realPropertyStructureField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("BfeNumre", Namespace="urn:oio:kombit:bygogmiljoe:stedoplysninger:7.0.0", Order=2)]
        public string[] BfeNumre {
            get {
                return this.bfeNumreField;
            }
            set {
                this.bfeNumreField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://rep.oio.dk/ebxml/xml/schemas/dkcc/2005/05/09/", Order=3)]
        public string BuildingIdentifier {
            get {
                return this.buildingIdentifierField;
            }
            set {
                this.buildingIdentifierField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:oio:kombit:bygogmiljoe:sagsteder:3.0.0")]
    public partial class Matrikel {
        
        private MATRLandParcelIdentificationStructureType[] mATRLandParcelIdentificationStructureField;
        
        private string[] bfeNumreField;
        
        [System.Xml.Serialization.XmlElementAttribute("MATRLandParcelIdentificationStructure", Namespace="http://rep.oio.dk/kms.dk/xml/schemas/2008/06/20/", Order=0)]
        public MATRLandParcelIdentificationStructureType[] MATRLandParcelIdentificationStructure {
            get {
                return this.mATRLandParcelIdentificationStructureField;
            }
            set {
                this.mATRLandParcelIdentificationStructureField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("BfeNumre", Namespace="urn:oio:kombit:bygogmiljoe:stedoplysninger:7.0.0", Order=1)]
        public string[] BfeNumre {
            get {
                return this.bfeNumreField;
            }
            set {
                this.bfeNumreField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:oio:kombit:bygogmiljoe:sagsteder:3.0.0")]
    public partial class Ejendom {
        
        private string commonPropertyUnitIdentifierField;
        
        private RealPropertyStructureType realPropertyStructureField;
        
        private string[] bfeNumreField;
        
        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://rep.oio.dk/e-ref.dk/xml/schemas/2008/06/15/", DataType="anyURI", Order=0)]
        public string CommonPropertyUnitIdentifier {
            get {
                return this.commonPropertyUnitIdentifierField;
            }
            set {
                this.commonPropertyUnitIdentifierField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://rep.oio.dk/bbr.dk/xml/schemas/2005/12/15/", Order=1)]
        public RealPropertyStructureType RealPropertyStructure {
            get {
                return this.realPropertyStructureField;
            }
            set {
                this.realPropertyStructureField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("BfeNumre", Namespace="urn:oio:kombit:bygogmiljoe:stedoplysninger:7.0.0", Order=2)]
        public string[] BfeNumre {
            get {
                return this.bfeNumreField;
            }
            set {
                this.bfeNumreField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:oio:kombit:bygogmiljoe:sagsteder:3.0.0")]
    public partial class Adresse {
        
        private AddressSpecificType addressSpecificField;
        
        private AddressPostalType addressPostalField;
        
        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://rep.oio.dk/xkom.dk/xml/schemas/2006/01/06/", Order=0)]
        public AddressSpecificType AddressSpecific {
            get {
                return this.addressSpecificField;
            }
            set {
                this.addressSpecificField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://rep.oio.dk/xkom.dk/xml/schemas/2006/01/06/", Order=1)]
        public AddressPostalType AddressPostal {
            get {
                return this.addressPostalField;
            }
            set {
                this.addressPostalField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:oio:kombit:bygogmiljoe:sagsteder:3.0.0")]
    public partial class SagensSteder {
        
        private string visningNavnField;
        
        private Adresse[] adresseField;
        
        private Ejendom[] ejendomField;
        
        private Matrikel[] matrikelField;
        
        private Bygning[] bygningField;
        
        private Enhed[] enhedField;
        
        private GeographicPointLocationType[] umatrikuleretField;
        
        private VirksomhedType[] virksomhedField;
        
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public string VisningNavn {
            get {
                return this.visningNavnField;
            }
            set {
                this.visningNavnField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("Adresse", Order=1)]
        public Adresse[] Adresse {
            get {
                return this.adresseField;
            }
            set {
                this.adresseField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("Ejendom", Order=2)]
        public Ejendom[] Ejendom {
            get {
                return this.ejendomField;
            }
            set {
                this.ejendomField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("Matrikel", Order=3)]
        public Matrikel[] Matrikel {
            get {
                return this.matrikelField;
            }
            set {
                this.matrikelField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("Bygning", Order=4)]
        public Bygning[] Bygning {
            get {
                return this.bygningField;
            }
            set {
                this.bygningField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("Enhed", Order=5)]
        public Enhed[] Enhed {
            get {
                return this.enhedField;
            }
            set {
                this.enhedField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayAttribute(Order=6)]
        [System.Xml.Serialization.XmlArrayItemAttribute("GeographicPointLocation", typeof(GeographicPointLocationType), Namespace="http://rep.oio.dk/bbr.dk/xml/schemas/2006/09/30/", IsNullable=false)]
        public GeographicPointLocationType[] Umatrikuleret {
            get {
                return this.umatrikuleretField;
            }
            set {
                this.umatrikuleretField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("Virksomhed", Namespace="urn:oio:kombit:bygogmiljoe:virksomhed:3.0.0", Order=7)]
        public VirksomhedType[] Virksomhed {
            get {
                return this.virksomhedField;
            }
            set {
                this.virksomhedField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:oio:kombit:bygogmiljoe:sagstatus:2.0.0")]
    public partial class SagStatusType {
        private System.DateTime statusTidspunktField;
        
        private string sagStatusKodeField;
        
        private string sagAndenMyndighedKodeField;
        
        private string statusTekstField;
        
        private SagStatusTypeInitiativPligt initiativPligtField;
        
        private System.DateTime fristDatoField;
        
        private bool fristDatoFieldSpecified;
        
        private string faseKodeField;
        
        private string fristNotifikationProfilKodeField;
        
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public System.DateTime StatusTidspunkt {
            get {
                return this.statusTidspunktField;
            }
            set {
                this.statusTidspunktField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public string SagStatusKode {
            get {
                return this.sagStatusKodeField;
            }
            set {
                this.sagStatusKodeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public string SagAndenMyndighedKode {
            get {
                return this.sagAndenMyndighedKodeField;
            }
            set {
                this.sagAndenMyndighedKodeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=3)]
        public string StatusTekst {
            get {
                return this.statusTekstField;
            }
            set {
                this.statusTekstField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=4)]
        public SagStatusTypeInitiativPligt InitiativPligt {
            get {
                return this.initiativPligtField;
            }
            set {
                this.initiativPligtField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="date", Order=5)]
        public System.DateTime FristDato {
            get {
                return this.fristDatoField;
            }
            set {
                this.fristDatoField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool FristDatoSpecified {
            get {
                return this.fristDatoFieldSpecified;
            }
            set {
                this.fristDatoFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Namespace="urn:oio:kombit:bygogmiljoe:faelles:1.0.0", Order=6)]
        public string FaseKode {
            get {
                return this.faseKodeField;
            }
            set {
                this.faseKodeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=7)]
        public string FristNotifikationProfilKode {
            get {
                return this.fristNotifikationProfilKodeField;
            }
            set {
                this.fristNotifikationProfilKodeField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:oio:kombit:bygogmiljoe:regelkonfiguration:1.0.0")]
    public partial class AktivitetTypeRefType {
        
        private string regelKonfigurationIDField;
        
        private string aktivitetTypeKodeField;
        
        private string sagTypeKodeField;
        
        private string interntNavnField;
        
        private string visningNavnField;
        
        private int prioritetField;
        
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public string RegelKonfigurationID {
            get {
                return this.regelKonfigurationIDField;
            }
            set {
                this.regelKonfigurationIDField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public string AktivitetTypeKode {
            get {
                return this.aktivitetTypeKodeField;
            }
            set {
                this.aktivitetTypeKodeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public string SagTypeKode {
            get {
                return this.sagTypeKodeField;
            }
            set {
                this.sagTypeKodeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=3)]
        public string InterntNavn {
            get {
                return this.interntNavnField;
            }
            set {
                this.interntNavnField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=4)]
        public string VisningNavn {
            get {
                return this.visningNavnField;
            }
            set {
                this.visningNavnField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=5)]
        public int Prioritet {
            get {
                return this.prioritetField;
            }
            set {
                this.prioritetField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:oio:kombit:bygogmiljoe:regelkonfiguration:1.0.0")]
    public partial class KlasseRefType {
        
        private string klassifikationSystemKodeField;
        
        private string klassifikationFacetKodeField;
        
        private string klasseKodeField;
        
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public string KlassifikationSystemKode {
            get {
                return this.klassifikationSystemKodeField;
            }
            set {
                this.klassifikationSystemKodeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public string KlassifikationFacetKode {
            get {
                return this.klassifikationFacetKodeField;
            }
            set {
                this.klassifikationFacetKodeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public string KlasseKode {
            get {
                return this.klasseKodeField;
            }
            set {
                this.klasseKodeField = value;
            }
        }
    }
}
