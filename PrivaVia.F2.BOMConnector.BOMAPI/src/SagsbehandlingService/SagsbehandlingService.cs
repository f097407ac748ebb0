namespace PrivaVia.F2.BOMConnector.BOMAPI.SagsbehandlingService {
    using System.Xml.Serialization;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(VilkaarDokumentationType))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(RedegoerelseDokumentationType))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(TilladelseDokumentationType))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(SagObjektDokumentationType))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(VirksomhedDokumentationType))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(FormularDokumentationType))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(ListepunktDokumentationType))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(OrienteringDokumentationType))]
    [System.Xml.Serialization.XmlIncludeAttribute(typeof(IkkeRelevantDokumentationType))]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:oio:kombit:bygogmiljoe:dokumentation:3.0.0")]
    public class AbstraktDokumentationType {
        
        private string dokumentationIDField;
        
        private DokumentationTypeRefType dokumentationTypeRefField;
        
        private AbstraktDokumentationTypeSigneringsBevis signeringsBevisField;
        
        private string[] filBilagReferenceListeField;
        
        private AbstraktDokumentationTypeDispensationAnmodning dispensationAnmodningField;
        
        private AbstraktDokumentationTypeFortrolighedAnmodning fortrolighedAnmodningField;
        
        private AbstraktDokumentationTypeFaerdiggrad faerdiggradField;
        
        private string[] tidligereIndsendelserListeField;
        
        [System.Xml.Serialization.XmlElementAttribute(Namespace="urn:oio:kombit:bygogmiljoe:faelles:1.0.0", Order=0)]
        public string DokumentationID {
            get {
                return this.dokumentationIDField;
            }
            set {
                this.dokumentationIDField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Namespace="urn:oio:kombit:bygogmiljoe:regelkonfiguration:1.0.0", Order=1)]
        public DokumentationTypeRefType DokumentationTypeRef {
            get {
                return this.dokumentationTypeRefField;
            }
            set {
                this.dokumentationTypeRefField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public AbstraktDokumentationTypeSigneringsBevis SigneringsBevis {
            get {
                return this.signeringsBevisField;
            }
            set {
                this.signeringsBevisField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayAttribute(Order=3)]
        [System.Xml.Serialization.XmlArrayItemAttribute("FilBilagID", Namespace="urn:oio:kombit:bygogmiljoe:faelles:1.0.0", IsNullable=false)]
        public string[] FilBilagReferenceListe {
            get {
                return this.filBilagReferenceListeField;
            }
            set {
                this.filBilagReferenceListeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=4)]
        public AbstraktDokumentationTypeDispensationAnmodning DispensationAnmodning {
            get {
                return this.dispensationAnmodningField;
            }
            set {
                this.dispensationAnmodningField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=5)]
        public AbstraktDokumentationTypeFortrolighedAnmodning FortrolighedAnmodning {
            get {
                return this.fortrolighedAnmodningField;
            }
            set {
                this.fortrolighedAnmodningField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=6)]
        public AbstraktDokumentationTypeFaerdiggrad Faerdiggrad {
            get {
                return this.faerdiggradField;
            }
            set {
                this.faerdiggradField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayAttribute(Order=7)]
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
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:oio:kombit:bygogmiljoe:regelkonfiguration:1.0.0")]
    public class DokumentationTypeRefType {
        
        private string regelKonfigurationIDField;
        
        private string dokumentationTypeKodeField;
        
        private string interntNavnField;
        
        private string visningNavnField;
        
        private DokumentationFormType dokumentationFormKodeField;
        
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
        public string DokumentationTypeKode {
            get {
                return this.dokumentationTypeKodeField;
            }
            set {
                this.dokumentationTypeKodeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public string InterntNavn {
            get {
                return this.interntNavnField;
            }
            set {
                this.interntNavnField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=3)]
        public string VisningNavn {
            get {
                return this.visningNavnField;
            }
            set {
                this.visningNavnField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=4)]
        public DokumentationFormType DokumentationFormKode {
            get {
                return this.dokumentationFormKodeField;
            }
            set {
                this.dokumentationFormKodeField = value;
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
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="urn:oio:kombit:bygogmiljoe:dokumentation:3.0.0")]
    public class AbstraktDokumentationTypeSigneringsBevis {
        
        private object[] itemsField;
        
        private ItemsChoiceType[] itemsElementNameField;

        [System.Xml.Serialization.XmlElementAttribute("DigitalSignaturBevis", typeof(DokumentType), Order=0)]
        [System.Xml.Serialization.XmlElementAttribute("FilBilagIndeholderSignering", typeof(bool), Order=0)]
        [System.Xml.Serialization.XmlElementAttribute("HaandsigneretDokument", typeof(DokumentType), Order=0)]
        [System.Xml.Serialization.XmlChoiceIdentifierAttribute("ItemsElementName")]
        public object[] Items {
            get {
                return this.itemsField;
            }
            set {
                this.itemsField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("ItemsElementName", Order=1)]
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public ItemsChoiceType[] ItemsElementName {
            get {
                return this.itemsElementNameField;
            }
            set {
                this.itemsElementNameField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:oio:kombit:bygogmiljoe:dokument:1.0.0")]
    public class DokumentType {
        
        private string dokumentIDField;
        
        private DokumentEgenskaberType dokumentEgenskaberField;
        
        private VariantType[] variantListeField;

        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public string DokumentID {
            get {
                return this.dokumentIDField;
            }
            set {
                this.dokumentIDField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public DokumentEgenskaberType DokumentEgenskaber {
            get {
                return this.dokumentEgenskaberField;
            }
            set {
                this.dokumentEgenskaberField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("VariantListe", Order=2)]
        public VariantType[] VariantListe {
            get {
                return this.variantListeField;
            }
            set {
                this.variantListeField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:oio:kombit:bygogmiljoe:dokument:1.0.0")]
    public class DokumentEgenskaberType {
        
        private string brugervendtNoegleTekstField;
        
        private string beskrivelseTekstField;
        
        private System.DateTime brevDatoField;
        
        private string titelTekstField;

        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public string BrugervendtNoegleTekst {
            get {
                return this.brugervendtNoegleTekstField;
            }
            set {
                this.brugervendtNoegleTekstField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public string BeskrivelseTekst {
            get {
                return this.beskrivelseTekstField;
            }
            set {
                this.beskrivelseTekstField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="date", Order=2)]
        public System.DateTime BrevDato {
            get {
                return this.brevDatoField;
            }
            set {
                this.brevDatoField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=3)]
        public string TitelTekst {
            get {
                return this.titelTekstField;
            }
            set {
                this.titelTekstField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:oio:kombit:bygogmiljoe:dokument:1.0.0")]
    public class VariantType {
        
        private string variantTekstField;
        
        private DelType[] delField;

        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public string VariantTekst {
            get {
                return this.variantTekstField;
            }
            set {
                this.variantTekstField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("Del", Order=1)]
        public DelType[] Del {
            get {
                return this.delField;
            }
            set {
                this.delField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:oio:kombit:bygogmiljoe:dokument:1.0.0")]
    public class DelType {
        
        private string delTekstField;
        
        private string indeksIdentifikatorField;
        
        private string indholdTekstField;
        
        private string mimeTypeTekstField;

        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public string DelTekst {
            get {
                return this.delTekstField;
            }
            set {
                this.delTekstField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="integer", Order=1)]
        public string IndeksIdentifikator {
            get {
                return this.indeksIdentifikatorField;
            }
            set {
                this.indeksIdentifikatorField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public string IndholdTekst {
            get {
                return this.indholdTekstField;
            }
            set {
                this.indholdTekstField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=3)]
        public string MimeTypeTekst {
            get {
                return this.mimeTypeTekstField;
            }
            set {
                this.mimeTypeTekstField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="urn:oio:kombit:bygogmiljoe:dokumentation:3.0.0")]
    public class AbstraktDokumentationTypeDispensationAnmodning {
        
        private string dispensationBegrundelseTekstField;

        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public string DispensationBegrundelseTekst {
            get {
                return this.dispensationBegrundelseTekstField;
            }
            set {
                this.dispensationBegrundelseTekstField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="urn:oio:kombit:bygogmiljoe:dokumentation:3.0.0")]
    public class AbstraktDokumentationTypeFortrolighedAnmodning {
        
        private bool fortrolighedAnmodetField;

        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public bool FortrolighedAnmodet {
            get {
                return this.fortrolighedAnmodetField;
            }
            set {
                this.fortrolighedAnmodetField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:oio:kombit:bygogmiljoe:dokumentation:vilkaar:3.0.0")]
    public class VilkaarDokumentationType : AbstraktDokumentationType {
        
        private SagVilkaarType[] sagVilkaarField;

        [System.Xml.Serialization.XmlElementAttribute("SagVilkaar", Order=0)]
        public SagVilkaarType[] SagVilkaar {
            get {
                return this.sagVilkaarField;
            }
            set {
                this.sagVilkaarField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:oio:kombit:bygogmiljoe:dokumentation:redegoerelse:3.0.0")]
    public class RedegoerelseDokumentationType : AbstraktDokumentationType {
        
        private string redegoerelseTekstField;
        
        private System.Nullable<System.DateTime> bbrDatoField;
        
        private bool bbrDatoFieldSpecified;

        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public string RedegoerelseTekst {
            get {
                return this.redegoerelseTekstField;
            }
            set {
                this.redegoerelseTekstField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(DataType="date", IsNullable=true, Order=1)]
        public System.Nullable<System.DateTime> BbrDato {
            get {
                return this.bbrDatoField;
            }
            set {
                this.bbrDatoField = value;
            }
        }
        
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        public bool BbrDatoSpecified {
            get {
                return this.bbrDatoFieldSpecified;
            }
            set {
                this.bbrDatoFieldSpecified = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:oio:kombit:bygogmiljoe:dokumentation:tilladelse:3.0.0")]
    public class TilladelseDokumentationType : AbstraktDokumentationType {
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:oio:kombit:bygogmiljoe:dokumentation:sagobjekt:3.0.0")]
    public class SagObjektDokumentationType : AbstraktDokumentationType {
        
        private SagObjektType[] sagObjektField;
        
        private SagObjektDokumentationTypeGeometriBilag geometriBilagField;

        [System.Xml.Serialization.XmlElementAttribute("SagObjekt", Namespace="urn:oio:kombit:bygogmiljoe:sagobjekt:1.0.0", Order=0)]
        public SagObjektType[] SagObjekt {
            get {
                return this.sagObjektField;
            }
            set {
                this.sagObjektField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public SagObjektDokumentationTypeGeometriBilag GeometriBilag {
            get {
                return this.geometriBilagField;
            }
            set {
                this.geometriBilagField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="urn:oio:kombit:bygogmiljoe:dokumentation:sagobjekt:3.0.0")]
    public class SagObjektDokumentationTypeGeometriBilag {
        
        private DokumentType gmlDokumentField;

        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public DokumentType GmlDokument {
            get {
                return this.gmlDokumentField;
            }
            set {
                this.gmlDokumentField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:oio:kombit:bygogmiljoe:dokumentation:virksomhed:3.0.0")]
    public class VirksomhedDokumentationType : AbstraktDokumentationType {
        
        private VirksomhedType[] virksomhedField;

        [System.Xml.Serialization.XmlElementAttribute("Virksomhed", Namespace="urn:oio:kombit:bygogmiljoe:virksomhed:3.0.0", Order=0)]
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
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:oio:kombit:bygogmiljoe:virksomhed:3.0.0")]
    public class VirksomhedType {
        
        private string cVRnumberIdentifierField;
        
        private string legalUnitNameField;
        
        private ProduktionsenhedType[] produktionsenhederListeField;

        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://rep.oio.dk/cvr.dk/xml/schemas/2005/03/22/", Order=0)]
        public string CVRnumberIdentifier {
            get {
                return this.cVRnumberIdentifierField;
            }
            set {
                this.cVRnumberIdentifierField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://rep.oio.dk/cvr.dk/xml/schemas/2005/03/22/", Order=1)]
        public string LegalUnitName {
            get {
                return this.legalUnitNameField;
            }
            set {
                this.legalUnitNameField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayAttribute(Order=2)]
        [System.Xml.Serialization.XmlArrayItemAttribute("Produktionsenhed", typeof(ProduktionsenhedType), IsNullable=false)]
        public ProduktionsenhedType[] ProduktionsenhederListe {
            get {
                return this.produktionsenhederListeField;
            }
            set {
                this.produktionsenhederListeField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:oio:kombit:bygogmiljoe:virksomhed:3.0.0")]
    public class ProduktionsenhedType {
        
        private string productionUnitIdentifierField;
        
        private string produktionsenhedNavnField;

        [System.Xml.Serialization.XmlElementAttribute(Namespace="http://rep.oio.dk/cvr.dk/xml/schemas/2005/03/22/", Order=0)]
        public string ProductionUnitIdentifier {
            get {
                return this.productionUnitIdentifierField;
            }
            set {
                this.productionUnitIdentifierField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public string ProduktionsenhedNavn {
            get {
                return this.produktionsenhedNavnField;
            }
            set {
                this.produktionsenhedNavnField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:oio:kombit:bygogmiljoe:dokumentation:formular:3.0.0")]
    public class FormularDokumentationType : AbstraktDokumentationType {
        
        private FormularDokumentationTypeFormularIndhold formularIndholdField;

        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public FormularDokumentationTypeFormularIndhold FormularIndhold {
            get {
                return this.formularIndholdField;
            }
            set {
                this.formularIndholdField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true, Namespace="urn:oio:kombit:bygogmiljoe:dokumentation:formular:3.0.0")]
    public class FormularDokumentationTypeFormularIndhold {
        
        private Felt[] feltField;
        
        private Tabel[] tabelField;
        
        private string idField;
        
        private string versionField;

        [System.Xml.Serialization.XmlElementAttribute("Felt", Order=0)]
        public Felt[] Felt {
            get {
                return this.feltField;
            }
            set {
                this.feltField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute("Tabel", Order=1)]
        public Tabel[] Tabel {
            get {
                return this.tabelField;
            }
            set {
                this.tabelField = value;
            }
        }

        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string id {
            get {
                return this.idField;
            }
            set {
                this.idField = value;
            }
        }
        
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string version {
            get {
                return this.versionField;
            }
            set {
                this.versionField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:oio:kombit:bygogmiljoe:dokumentation:listepunkt:3.0.0")]
    public class ListepunktDokumentationType : AbstraktDokumentationType {
        
        private HovedAktivitetType hovedAktivitetField;
        
        private ListepunktType[] biAktiviteterListeField;

        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public HovedAktivitetType HovedAktivitet {
            get {
                return this.hovedAktivitetField;
            }
            set {
                this.hovedAktivitetField = value;
            }
        }
        
        [System.Xml.Serialization.XmlArrayAttribute(Order=1)]
        [System.Xml.Serialization.XmlArrayItemAttribute("Listepunkt", Namespace="urn:oio:kombit:bygogmiljoe:mst:listepunkt:3.0.0", IsNullable=false)]
        public ListepunktType[] BiAktiviteterListe {
            get {
                return this.biAktiviteterListeField;
            }
            set {
                this.biAktiviteterListeField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:oio:kombit:bygogmiljoe:dokumentation:orientering:3.0.0")]
    public class OrienteringDokumentationType : AbstraktDokumentationType {
        
        private bool kvitteretIndikatorField;

        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public bool KvitteretIndikator {
            get {
                return this.kvitteretIndikatorField;
            }
            set {
                this.kvitteretIndikatorField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:oio:kombit:bygogmiljoe:dokumentation:ikkerelevant:3.0.0")]
    public class IkkeRelevantDokumentationType : AbstraktDokumentationType {
        
        private string redegoerelseTekstField;

        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public string RedegoerelseTekst {
            get {
                return this.redegoerelseTekstField;
            }
            set {
                this.redegoerelseTekstField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:oio:kombit:bygogmiljoe:indsendelse:4.0.0")]
    public class IndsendelseRefType {
        
        private string indsendelseIDField;
        
        private string bOMSagIDField;
        
        private int indsendelseLoebenrField;
        
        private System.DateTime indsendelseDatoTidField;

        [System.Xml.Serialization.XmlElementAttribute(Namespace="urn:oio:kombit:bygogmiljoe:faelles:1.0.0", Order=0)]
        public string IndsendelseID {
            get {
                return this.indsendelseIDField;
            }
            set {
                this.indsendelseIDField = value;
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
        
        [System.Xml.Serialization.XmlElementAttribute(Namespace="urn:oio:kombit:bygogmiljoe:faelles:1.0.0", Order=2)]
        public int IndsendelseLoebenr {
            get {
                return this.indsendelseLoebenrField;
            }
            set {
                this.indsendelseLoebenrField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Namespace="urn:oio:kombit:bygogmiljoe:faelles:1.0.0", Order=3)]
        public System.DateTime IndsendelseDatoTid {
            get {
                return this.indsendelseDatoTidField;
            }
            set {
                this.indsendelseDatoTidField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:oio:kombit:bygogmiljoe:indsendelse:4.0.0")]
    public class MyndighedType {
        
        private string myndighedNavnField;
        
        private string myndighedCVRField;

        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public string MyndighedNavn {
            get {
                return this.myndighedNavnField;
            }
            set {
                this.myndighedNavnField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public string MyndighedCVR {
            get {
                return this.myndighedCVRField;
            }
            set {
                this.myndighedCVRField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:oio:kombit:bygogmiljoe:indsendelse:4.0.0")]
    public class MyndighedPartType {
        
        private MyndighedType myndighedField;
        
        private MyndighedType behandlendeMyndighedField;

        [System.Xml.Serialization.XmlElementAttribute(Order=0)]
        public MyndighedType Myndighed {
            get {
                return this.myndighedField;
            }
            set {
                this.myndighedField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=1)]
        public MyndighedType BehandlendeMyndighed {
            get {
                return this.behandlendeMyndighedField;
            }
            set {
                this.behandlendeMyndighedField = value;
            }
        }
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:oio:kombit:bygogmiljoe:regelkonfiguration:1.0.0")]
    public class KonfliktTypeRefType {
        
        private string regelKonfigurationIDField;
        
        private string konfliktTypeKodeField;
        
        private string interntNavnField;
        
        private string visningNavnField;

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
        public string KonfliktTypeKode {
            get {
                return this.konfliktTypeKodeField;
            }
            set {
                this.konfliktTypeKodeField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=2)]
        public string InterntNavn {
            get {
                return this.interntNavnField;
            }
            set {
                this.interntNavnField = value;
            }
        }
        
        [System.Xml.Serialization.XmlElementAttribute(Order=3)]
        public string VisningNavn {
            get {
                return this.visningNavnField;
            }
            set {
                this.visningNavnField = value;
            }
        }
    }
}
