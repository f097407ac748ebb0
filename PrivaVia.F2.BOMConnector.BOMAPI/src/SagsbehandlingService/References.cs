namespace PrivaVia.F2.BOMConnector.BOMAPI.SagsbehandlingService {
    using System.Xml.Serialization;
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:oio:kombit:bygogmiljoe:regelkonfiguration:1.0.0")]
    public class SagTypeRefType {
        
        private string regelKonfigurationIDField;
        
        private string sagOmraadeKodeField;
        
        private string sagTypeKodeField;
        
        private string interntNavnField;
        
        private string visningNavnField;
        
        private BehandlingTypeKodeType behandlingTypeKodeField;
        
        private int prioritetField;
        
        private KlasseRefType[] klasseRefListeField;
        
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
        public string SagOmraadeKode {
            get {
                return this.sagOmraadeKodeField;
            }
            set {
                this.sagOmraadeKodeField = value;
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
        public BehandlingTypeKodeType BehandlingTypeKode {
            get {
                return this.behandlingTypeKodeField;
            }
            set {
                this.behandlingTypeKodeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=6)]
        public int Prioritet {
            get {
                return this.prioritetField;
            }
            set {
                this.prioritetField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayAttribute(Order=7)]
        [System.Xml.Serialization.XmlArrayItemAttribute("KlasseRef", IsNullable=false)]
        public KlasseRefType[] KlasseRefListe {
            get {
                return this.klasseRefListeField;
            }
            set {
                this.klasseRefListeField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:oio:kombit:bygogmiljoe:sag:4.0.0")]
    public class BOMSagType {
        
        private string bOMSagIDField;
        
        private string bomNummerField;
        
        private SagTypeRefType sagTypeRefField;
        
        private BOMSagTypeTilknyttetAnsoeger[] tilknyttetAnsoegerListeField;
        
        private AktivitetTypeRefType[] aktivitetListeField;
        
        private string projektIDField;
        
        private string projektNavnTekstField;
        
        private SagStatusType sagStatusField;
        
        private string sagServiceMaalKodeField;
        
        private SagensSteder sagStederField;
        
        private BOMSagTypeBeregnetDokumentationKravListe beregnetDokumentationKravListeField;
        
        private BOMSagTypeKonfliktRapportKrav[] beregnetKonfliktRapportKravListeField;
        
        [System.Xml.Serialization.XmlElementAttribute(Namespace="urn:oio:kombit:bygogmiljoe:faelles:1.0.0", Order=0)]
        public string BOMSagID {
            get {
                return this.bOMSagIDField;
            }
            set {
                this.bOMSagIDField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public string BomNummer {
            get {
                return this.bomNummerField;
            }
            set {
                this.bomNummerField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Namespace="urn:oio:kombit:bygogmiljoe:regelkonfiguration:1.0.0", Order=2)]
        public SagTypeRefType SagTypeRef {
            get {
                return this.sagTypeRefField;
            }
            set {
                this.sagTypeRefField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayAttribute(Order=3)]
        [System.Xml.Serialization.XmlArrayItemAttribute("TilknyttetAnsoeger", IsNullable=false)]
        public BOMSagTypeTilknyttetAnsoeger[] TilknyttetAnsoegerListe {
            get {
                return this.tilknyttetAnsoegerListeField;
            }
            set {
                this.tilknyttetAnsoegerListeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayAttribute(Order=4)]
        [System.Xml.Serialization.XmlArrayItemAttribute("AktivitetTypeRef", Namespace="urn:oio:kombit:bygogmiljoe:regelkonfiguration:1.0.0", IsNullable=false)]
        public AktivitetTypeRefType[] AktivitetListe {
            get {
                return this.aktivitetListeField;
            }
            set {
                this.aktivitetListeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=5)]
        public string ProjektID {
            get {
                return this.projektIDField;
            }
            set {
                this.projektIDField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=6)]
        public string ProjektNavnTekst {
            get {
                return this.projektNavnTekstField;
            }
            set {
                this.projektNavnTekstField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Namespace="urn:oio:kombit:bygogmiljoe:sagstatus:2.0.0", Order=7)]
        public SagStatusType SagStatus {
            get {
                return this.sagStatusField;
            }
            set {
                this.sagStatusField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=8)]
        public string SagServiceMaalKode {
            get {
                return this.sagServiceMaalKodeField;
            }
            set {
                this.sagServiceMaalKodeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Namespace="urn:oio:kombit:bygogmiljoe:sagsteder:3.0.0", Order=9)]
        public SagensSteder SagSteder {
            get {
                return this.sagStederField;
            }
            set {
                this.sagStederField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=10)]
        public BOMSagTypeBeregnetDokumentationKravListe BeregnetDokumentationKravListe {
            get {
                return this.beregnetDokumentationKravListeField;
            }
            set {
                this.beregnetDokumentationKravListeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayAttribute(Order=11)]
        [System.Xml.Serialization.XmlArrayItemAttribute("KonfliktRapportKrav", IsNullable=false)]
        public BOMSagTypeKonfliktRapportKrav[] BeregnetKonfliktRapportKravListe {
            get {
                return this.beregnetKonfliktRapportKravListeField;
            }
            set {
                this.beregnetKonfliktRapportKravListeField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="urn:oio:kombit:bygogmiljoe:sag:4.0.0")]
    public class BOMSagTypeTilknyttetAnsoeger {
        
        private string navnTekstField;
        
        private string emailTekstField;
        
        private string telefonTekstField;
        
        private bool vilKontaktesViaTelefonIndikatorField;
        
        private bool vilKontaktesViaEmailIndikatorField;
        
        private AddressPostalType addressPostalField;
        
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public string NavnTekst {
            get {
                return this.navnTekstField;
            }
            set {
                this.navnTekstField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public string EmailTekst {
            get {
                return this.emailTekstField;
            }
            set {
                this.emailTekstField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public string TelefonTekst {
            get {
                return this.telefonTekstField;
            }
            set {
                this.telefonTekstField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=3)]
        public bool VilKontaktesViaTelefonIndikator {
            get {
                return this.vilKontaktesViaTelefonIndikatorField;
            }
            set {
                this.vilKontaktesViaTelefonIndikatorField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=4)]
        public bool VilKontaktesViaEmailIndikator {
            get {
                return this.vilKontaktesViaEmailIndikatorField;
            }
            set {
                this.vilKontaktesViaEmailIndikatorField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://rep.oio.dk/xkom.dk/xml/schemas/2006/01/06/", Order=5)]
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
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="urn:oio:kombit:bygogmiljoe:sag:4.0.0")]
    public class BOMSagTypeBeregnetDokumentationKravListe {
        
        private bool beregningIkkeFaerdiggjortField;
        
        private bool beregningIkkeFaerdiggjortFieldSpecified;
        
        private DokumentationKravType[] dokumentationKravField;
        
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public bool BeregningIkkeFaerdiggjort {
            get {
                return this.beregningIkkeFaerdiggjortField;
            }
            set {
                this.beregningIkkeFaerdiggjortField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool BeregningIkkeFaerdiggjortSpecified {
            get {
                return this.beregningIkkeFaerdiggjortFieldSpecified;
            }
            set {
                this.beregningIkkeFaerdiggjortFieldSpecified = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("DokumentationKrav", Order=1)]
        public DokumentationKravType[] DokumentationKrav {
            get {
                return this.dokumentationKravField;
            }
            set {
                this.dokumentationKravField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="urn:oio:kombit:bygogmiljoe:sag:4.0.0")]
    public class BOMSagTypeKonfliktRapportKrav {
        
        private KonfliktTypeRefType konfliktTypeRefField;
        
        [System.Xml.Serialization.XmlElementAttribute(Namespace="urn:oio:kombit:bygogmiljoe:regelkonfiguration:1.0.0", Order=0)]
        public KonfliktTypeRefType KonfliktTypeRef {
            get {
                return this.konfliktTypeRefField;
            }
            set {
                this.konfliktTypeRefField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:oio:kombit:bygogmiljoe:indsendelse:4.0.0")]
    public class IndsendelseType {
        
        private string indsendelseIDField;
        
        private BOMSagType bOMSagField;
        
        private IndsendelseTypeIndsender indsenderField;
        
        private IndsendelseTypeFuldmagtHaver fuldmagtHaverField;
        
        private System.DateTime indsendelseDatoTidField;
        
        private int indsendelseLoebenrField;
        
        private MyndighedPartType ansvarligMyndighedField;
        
        private MyndighedPartType[] tilknyttedeMyndighederListeField;
        
        private IndsendelseRefType[] tidligereIndsendelserListeField;
        
        private string indsendelseTitelTekstField;
        
        private DokumentType indsendelseDokumentField;
        
        private DokumentType indsendelseDokumentGaeldendeField;
        
        private DokumentType konfliktRapportDokumentField;
        
        private IndsendelseTypeFilBilag[] filBilagListeField;
        
        private IndsendelseTypeDokumentationListe dokumentationListeField;
        
        private KonfliktResultat[] konfliktListeField;
        
        private MyndighedSagType myndighedSagField;
        
        private SagsbehandlerType sagsbehandlerField;
        
        [System.Xml.Serialization.XmlElementAttribute(Namespace="urn:oio:kombit:bygogmiljoe:faelles:1.0.0", Order=0)]
        public string IndsendelseID {
            get {
                return this.indsendelseIDField;
            }
            set {
                this.indsendelseIDField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Namespace="urn:oio:kombit:bygogmiljoe:sag:4.0.0", Order=1)]
        public BOMSagType BOMSag {
            get {
                return this.bOMSagField;
            }
            set {
                this.bOMSagField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public IndsendelseTypeIndsender Indsender {
            get {
                return this.indsenderField;
            }
            set {
                this.indsenderField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=3)]
        public IndsendelseTypeFuldmagtHaver FuldmagtHaver {
            get {
                return this.fuldmagtHaverField;
            }
            set {
                this.fuldmagtHaverField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Namespace="urn:oio:kombit:bygogmiljoe:faelles:1.0.0", Order=4)]
        public System.DateTime IndsendelseDatoTid {
            get {
                return this.indsendelseDatoTidField;
            }
            set {
                this.indsendelseDatoTidField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Namespace="urn:oio:kombit:bygogmiljoe:faelles:1.0.0", Order=5)]
        public int IndsendelseLoebenr {
            get {
                return this.indsendelseLoebenrField;
            }
            set {
                this.indsendelseLoebenrField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=6)]
        public MyndighedPartType AnsvarligMyndighed {
            get {
                return this.ansvarligMyndighedField;
            }
            set {
                this.ansvarligMyndighedField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayAttribute(Order=7)]
        [System.Xml.Serialization.XmlArrayItemAttribute("TilknyttetMyndighed", IsNullable=false)]
        public MyndighedPartType[] TilknyttedeMyndighederListe {
            get {
                return this.tilknyttedeMyndighederListeField;
            }
            set {
                this.tilknyttedeMyndighederListeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayAttribute(Order=8)]
        [System.Xml.Serialization.XmlArrayItemAttribute("IndsendelseRef", IsNullable=false)]
        public IndsendelseRefType[] TidligereIndsendelserListe {
            get {
                return this.tidligereIndsendelserListeField;
            }
            set {
                this.tidligereIndsendelserListeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=9)]
        public string IndsendelseTitelTekst {
            get {
                return this.indsendelseTitelTekstField;
            }
            set {
                this.indsendelseTitelTekstField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=10)]
        public DokumentType IndsendelseDokument {
            get {
                return this.indsendelseDokumentField;
            }
            set {
                this.indsendelseDokumentField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=11)]
        public DokumentType IndsendelseDokumentGaeldende {
            get {
                return this.indsendelseDokumentGaeldendeField;
            }
            set {
                this.indsendelseDokumentGaeldendeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=12)]
        public DokumentType KonfliktRapportDokument {
            get {
                return this.konfliktRapportDokumentField;
            }
            set {
                this.konfliktRapportDokumentField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayAttribute(Order=13)]
        [System.Xml.Serialization.XmlArrayItemAttribute("FilBilag", IsNullable=false)]
        public IndsendelseTypeFilBilag[] FilBilagListe {
            get {
                return this.filBilagListeField;
            }
            set {
                this.filBilagListeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=14)]
        public IndsendelseTypeDokumentationListe DokumentationListe {
            get {
                return this.dokumentationListeField;
            }
            set {
                this.dokumentationListeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayAttribute(Order=15)]
        [System.Xml.Serialization.XmlArrayItemAttribute("KonfliktResultat", Namespace="urn:oio:kombit:bygogmiljoe:indsendelse:konflikt:1.0.0", IsNullable=false)]
        public KonfliktResultat[] KonfliktListe {
            get {
                return this.konfliktListeField;
            }
            set {
                this.konfliktListeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Namespace="urn:oio:kombit:bygogmiljoe:indsendelse:myndighedsag:1.0.0", Order=16)]
        public MyndighedSagType MyndighedSag {
            get {
                return this.myndighedSagField;
            }
            set {
                this.myndighedSagField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Namespace="urn:oio:kombit:bygogmiljoe:sagsbehandler:1.0.0", Order=17)]
        public SagsbehandlerType Sagsbehandler {
            get {
                return this.sagsbehandlerField;
            }
            set {
                this.sagsbehandlerField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="urn:oio:kombit:bygogmiljoe:indsendelse:4.0.0")]
    public class IndsendelseTypeIndsender {
        
        private string navnTekstField;
        
        private string emailTekstField;
        
        private string telefonTekstField;
        
        private bool vilKontaktesViaTelefonIndikatorField;
        
        private bool vilKontaktesViaEmailIndikatorField;
        
        private string identifikationField;
        
        private AddressPostalType addressPostalField;
        
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public string NavnTekst {
            get {
                return this.navnTekstField;
            }
            set {
                this.navnTekstField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public string EmailTekst {
            get {
                return this.emailTekstField;
            }
            set {
                this.emailTekstField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public string TelefonTekst {
            get {
                return this.telefonTekstField;
            }
            set {
                this.telefonTekstField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=3)]
        public bool VilKontaktesViaTelefonIndikator {
            get {
                return this.vilKontaktesViaTelefonIndikatorField;
            }
            set {
                this.vilKontaktesViaTelefonIndikatorField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=4)]
        public bool VilKontaktesViaEmailIndikator {
            get {
                return this.vilKontaktesViaEmailIndikatorField;
            }
            set {
                this.vilKontaktesViaEmailIndikatorField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=5)]
        public string Identifikation {
            get {
                return this.identifikationField;
            }
            set {
                this.identifikationField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://rep.oio.dk/xkom.dk/xml/schemas/2006/01/06/", Order=6)]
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
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="urn:oio:kombit:bygogmiljoe:indsendelse:4.0.0")]
    public class IndsendelseTypeFuldmagtHaver {
        
        private string identifikationField;
        
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public string Identifikation {
            get {
                return this.identifikationField;
            }
            set {
                this.identifikationField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="urn:oio:kombit:bygogmiljoe:indsendelse:4.0.0")]
    public class IndsendelseTypeFilBilag {
        
        private string filBilagIDField;
        
        private int filBilagVersionIdentifikatorField;
        
        private DokumentType dokumentField;
        
        private string[] tidligereIndsendelserListeField;
        
        [System.Xml.Serialization.XmlElementAttribute(Namespace="urn:oio:kombit:bygogmiljoe:faelles:1.0.0", Order=0)]
        public string FilBilagID {
            get {
                return this.filBilagIDField;
            }
            set {
                this.filBilagIDField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public int FilBilagVersionIdentifikator {
            get {
                return this.filBilagVersionIdentifikatorField;
            }
            set {
                this.filBilagVersionIdentifikatorField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Namespace="urn:oio:kombit:bygogmiljoe:dokument:1.0.0", Order=2)]
        public DokumentType Dokument {
            get {
                return this.dokumentField;
            }
            set {
                this.dokumentField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayAttribute(Order=3)]
        [System.Xml.Serialization.XmlArrayItemAttribute("IndsendelseID", Namespace="urn:oio:kombit:bygogmiljoe:faelles:1.0.0", IsNullable=false)]
        public string[] TidligereIndsendelserListe {
            get {
                return this.tidligereIndsendelserListeField;
            }
            set {
                this.tidligereIndsendelserListeField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="urn:oio:kombit:bygogmiljoe:indsendelse:4.0.0")]
    public class IndsendelseTypeDokumentationListe {
        
        private AbstraktDokumentationType[] itemsField;
        
        [System.Xml.Serialization.XmlElementAttribute("FormularDokumentation", typeof(FormularDokumentationType), Namespace="urn:oio:kombit:bygogmiljoe:dokumentation:formular:3.0.0", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute("IkkeRelevantDokumentation", typeof(IkkeRelevantDokumentationType), Namespace="urn:oio:kombit:bygogmiljoe:dokumentation:ikkerelevant:3.0.0", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute("ListepunktDokumentation", typeof(ListepunktDokumentationType), Namespace="urn:oio:kombit:bygogmiljoe:dokumentation:listepunkt:3.0.0", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute("OrienteringDokumentation", typeof(OrienteringDokumentationType), Namespace="urn:oio:kombit:bygogmiljoe:dokumentation:orientering:3.0.0", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute("RedegoerelseDokumentation", typeof(RedegoerelseDokumentationType), Namespace="urn:oio:kombit:bygogmiljoe:dokumentation:redegoerelse:3.0.0", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute("SagObjektDokumentation", typeof(SagObjektDokumentationType), Namespace="urn:oio:kombit:bygogmiljoe:dokumentation:sagobjekt:3.0.0", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute("TilladelseDokumentation", typeof(TilladelseDokumentationType), Namespace="urn:oio:kombit:bygogmiljoe:dokumentation:tilladelse:3.0.0", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute("VilkaarDokumentation", typeof(VilkaarDokumentationType), Namespace="urn:oio:kombit:bygogmiljoe:dokumentation:vilkaar:3.0.0", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute("VirksomhedDokumentation", typeof(VirksomhedDokumentationType), Namespace="urn:oio:kombit:bygogmiljoe:dokumentation:virksomhed:3.0.0", Order=0)]
        public AbstraktDokumentationType[] Items {
            get {
                return this.itemsField;
            }
            set {
                this.itemsField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="urn:oio:kombit:bygogmiljoe:indsendelse:konflikt:1.0.0")]
    public class KonfliktResultat {
        
        private KonfliktTypeRefType konfliktTypeRefField;
        
        private KonfliktResultatKonfliktStatusKode konfliktStatusKodeField;
        
        [System.Xml.Serialization.XmlElementAttribute(Namespace="urn:oio:kombit:bygogmiljoe:regelkonfiguration:1.0.0", Order=0)]
        public KonfliktTypeRefType KonfliktTypeRef {
            get {
                return this.konfliktTypeRefField;
            }
            set {
                this.konfliktTypeRefField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public KonfliktResultatKonfliktStatusKode KonfliktStatusKode {
            get {
                return this.konfliktStatusKodeField;
            }
            set {
                this.konfliktStatusKodeField = value;
            }
        }
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:oio:Kombit.BygOgMiljoe.Web.Sagsbehandling.Contracts.FaultTypes:2.0")]
    public class TransaktionFaultType {
        
        private ServiceFaultDetail detailField;
        
        private string faultActorField;
        
        private string faultCodeField;
        
        private string faultStringField;
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=0)]
        public ServiceFaultDetail Detail {
            get {
                return this.detailField;
            }
            set {
                this.detailField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=1)]
        public string FaultActor {
            get {
                return this.faultActorField;
            }
            set {
                this.faultActorField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(IsNullable=true, Order=2)]
        public string FaultCode {
            get {
                return this.faultCodeField;
            }
            set {
                this.faultCodeField = value;
            }
        }
        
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

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="LaesAnsoegningRequest", WrapperNamespace="urn:oio:Kombit.BygOgMiljoe.Web.Sagsbehandling.Contracts.SagsbehandlingService:7.0.0", IsWrapped=true)]
    public class LaesAnsoegningRequest {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="urn:oio:Kombit.BygOgMiljoe.Web.Sagsbehandling.Contracts.SagsbehandlingService:7.0" +
            ".0", Order=0)]
        public string AnsoegningId;
        
        public LaesAnsoegningRequest() {
        }
        
        public LaesAnsoegningRequest(string AnsoegningId) {
            this.AnsoegningId = AnsoegningId;
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.ServiceModel.MessageContractAttribute(WrapperName="LaesAnsoegningResponse", WrapperNamespace="urn:oio:Kombit.BygOgMiljoe.Web.Sagsbehandling.Contracts.SagsbehandlingService:7.0.0", IsWrapped=true)]
    public class LaesAnsoegningResponse {
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="urn:oio:kombit:bygogmiljoe:indsendelse:4.0.0", Order=0)]
        [System.Xml.Serialization.XmlElementAttribute(Namespace="urn:oio:kombit:bygogmiljoe:indsendelse:4.0.0")]
        public IndsendelseType Indsendelse;
        
        [System.ServiceModel.MessageBodyMemberAttribute(Namespace="urn:oio:kombit:bygogmiljoe:serviceMaalStatistik:1.0.0", Order=1)]
        [System.Xml.Serialization.XmlElementAttribute(Namespace="urn:oio:kombit:bygogmiljoe:serviceMaalStatistik:1.0.0")]
        public ServiceMaalStatistikType ServiceMaalStatistik;
        
        public LaesAnsoegningResponse() {
        }
        
        public LaesAnsoegningResponse(IndsendelseType Indsendelse, ServiceMaalStatistikType ServiceMaalStatistik) {
            this.Indsendelse = Indsendelse;
            this.ServiceMaalStatistik = ServiceMaalStatistik;
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://schemas.datacontract.org/2004/07/Kombit.BygOgMiljoe.Web.Sagsbehandling.Contract" +
        "s.Sagsbehandling.Version7")]
    public class AnsoegningId {
        
        private string idField;
        
        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public string Id {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:oio:kombit:bygogmiljoe:serviceMaalStatistikker:1.0.0")]
    public class ServiceMaalStatistikkerType {
        
        private ServiceMaalStatistikType[] serviceMaalStatistikField;
        
        [System.Xml.Serialization.XmlElementAttribute("ServiceMaalStatistik", Order=0)]
        public ServiceMaalStatistikType[] ServiceMaalStatistik {
            get {
                return this.serviceMaalStatistikField;
            }
            set {
                this.serviceMaalStatistikField = value;
            }
        }
    }
}
