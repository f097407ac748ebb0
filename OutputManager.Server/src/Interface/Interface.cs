namespace OutputManager.Server.Interface {
    using System.Xml.Serialization;

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.18060")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:oio:fjernprint:1.0.0")]
    [System.Xml.Serialization.XmlRootAttribute("FarveSHKode", Namespace="urn:oio:fjernprint:1.0.0", IsNullable=false)]
    public enum FarveSHKodeType {
        
        SH,
        
        Farve,
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.18060")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:oio:dkal:1.0.0", IncludeInSchema=false)]
    public enum ItemChoiceType {
                
        [System.Xml.Serialization.XmlEnumAttribute("urn:oio:adir:dagpenge:2009.07.01:CPRnummerIdentifikator")]
        CPRnummerIdentifikator,
        
        [System.Xml.Serialization.XmlEnumAttribute("urn:oio:adir:dagpenge:2009.07.01:CVRnummerIdentifikator")]
        CVRnummerIdentifikator,
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.18060")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:oio:fjernprint:1.0.0", IncludeInSchema=false)]
    public enum ItemsChoiceType {
                
        [System.Xml.Serialization.XmlEnumAttribute("http://rep.oio.dk/ebxml/xml/schemas/dkcc/2003/02/13/:FloorIdentifier")]
        FloorIdentifier,
        
        [System.Xml.Serialization.XmlEnumAttribute("http://rep.oio.dk/ebxml/xml/schemas/dkcc/2003/02/13/:MailDeliverySublocationIdentifier")]
        MailDeliverySublocationIdentifier,
        
        [System.Xml.Serialization.XmlEnumAttribute("http://rep.oio.dk/ebxml/xml/schemas/dkcc/2003/02/13/:StreetBuildingIdentifier")]
        StreetBuildingIdentifier,
        
        [System.Xml.Serialization.XmlEnumAttribute("http://rep.oio.dk/ebxml/xml/schemas/dkcc/2003/02/13/:SuiteIdentifier")]
        SuiteIdentifier,
        
        [System.Xml.Serialization.XmlEnumAttribute("http://rep.oio.dk/ebxml/xml/schemas/dkcc/2005/03/15/:DistrictSubdivisionIdentifier")]
        DistrictSubdivisionIdentifier,
        
        [System.Xml.Serialization.XmlEnumAttribute("http://rep.oio.dk/ebxml/xml/schemas/dkcc/2005/03/15/:PostCodeIdentifier")]
        PostCodeIdentifier,
        
        [System.Xml.Serialization.XmlEnumAttribute("http://rep.oio.dk/ebxml/xml/schemas/dkcc/2005/03/15/:StreetName")]
        StreetName,
        
        [System.Xml.Serialization.XmlEnumAttribute("http://rep.oio.dk/ebxml/xml/schemas/dkcc/2005/05/13/:PostOfficeBoxIdentifier")]
        PostOfficeBoxIdentifier,
        
        [System.Xml.Serialization.XmlEnumAttribute("http://rep.oio.dk/ebxml/xml/schemas/dkcc/2005/05/19/:PostalAddressFifthLineText")]
        PostalAddressFifthLineText,
        
        [System.Xml.Serialization.XmlEnumAttribute("http://rep.oio.dk/ebxml/xml/schemas/dkcc/2005/05/19/:PostalAddressFirstLineText")]
        PostalAddressFirstLineText,
        
        [System.Xml.Serialization.XmlEnumAttribute("http://rep.oio.dk/ebxml/xml/schemas/dkcc/2005/05/19/:PostalAddressFourthLineText")]
        PostalAddressFourthLineText,
        
        [System.Xml.Serialization.XmlEnumAttribute("http://rep.oio.dk/ebxml/xml/schemas/dkcc/2005/05/19/:PostalAddressSecondLineText")]
        PostalAddressSecondLineText,
        
        [System.Xml.Serialization.XmlEnumAttribute("http://rep.oio.dk/ebxml/xml/schemas/dkcc/2005/05/19/:PostalAddressSixthLineText")]
        PostalAddressSixthLineText,
        
        [System.Xml.Serialization.XmlEnumAttribute("http://rep.oio.dk/ebxml/xml/schemas/dkcc/2005/05/19/:PostalAddressThirdLineText")]
        PostalAddressThirdLineText,
        
        CoNavn,
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.18060")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:oio:fjernprint:1.0.0", IncludeInSchema=false)]
    public enum ItemsChoiceType1 {
                
        [System.Xml.Serialization.XmlEnumAttribute("urn:oio:dkal:1.0.0:BilagIdentifikator")]
        BilagIdentifikator,
        
        [System.Xml.Serialization.XmlEnumAttribute("urn:oio:dkal:1.0.0:VedhaeftningIndholdData")]
        VedhaeftningIndholdData,
        
        [System.Xml.Serialization.XmlEnumAttribute("urn:oio:dkal:1.0.0:VedhaeftningIndholdURLreference")]
        VedhaeftningIndholdURLreference,
        
        VedhaeftSomIndholdDataIndikator,
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.18060")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:oio:fjernprint:1.0.0")]
    [System.Xml.Serialization.XmlRootAttribute("KanalKode", Namespace="urn:oio:fjernprint:1.0.0", IsNullable=false)]
    public enum KanalKodeType {
        
        [System.Xml.Serialization.XmlEnumAttribute("Digital Post")]
        DigitalPost,
        
        [System.Xml.Serialization.XmlEnumAttribute("Fysisk Post")]
        FysiskPost,
    }
    
        public enum KanalValgKodeType {
            [System.Xml.Serialization.XmlEnumAttribute("Digital Post")]
            DigitalPost,
            
            [System.Xml.Serialization.XmlEnumAttribute("Fysisk Post")]
            FysiskPost,
            
            [System.Xml.Serialization.XmlEnumAttribute("Kan ikke sendes")]
            Kanikkesendes,
        }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.18060")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:oio:fjernprint:1.0.0")]
    [System.Xml.Serialization.XmlRootAttribute("KuvertTypeKode", Namespace="urn:oio:fjernprint:1.0.0", IsNullable=false)]
    public enum KuvertTypeKodeType {
        C4,
        
        C5,
        
        MA,
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.18060")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:oio:fjernprint:1.0.0")]
    [System.Xml.Serialization.XmlRootAttribute("KvitteringsTypeKode", Namespace="urn:oio:fjernprint:1.0.0", IsNullable=false)]
    public enum KvitteringsTypeKodeType {
        
        Alle,
        
        Ingen,
        
        [System.Xml.Serialization.XmlEnumAttribute("Kun fejl")]
        Kunfejl,
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.18060")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:oio:dkal:1.0.0")]
    public enum MeddelelseSvarTypeNavnType {
        
        angivet,
        
        ikkeMuligt,
        
        standard,
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.18060")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:oio:fjernprint:1.0.0")]
    [System.Xml.Serialization.XmlRootAttribute("PostKategoriKode", Namespace="urn:oio:fjernprint:1.0.0", IsNullable=false)]
    public enum PostKategoriKodeType {
        
        Prioritaire,
        
        Economique,
        
        Bulk,
        
        Rekommanderet,
        
        [System.Xml.Serialization.XmlEnumAttribute("Rekommanderet med modtagerbevis")]
        Rekommanderetmedmodtagerbevis,
        
        Forkyndelse,
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.18060")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:oio:fjernprint:1.0.0")]
    [System.Xml.Serialization.XmlRootAttribute("SimplexDuplexKode", Namespace="urn:oio:fjernprint:1.0.0", IsNullable=false)]
    public enum SimplexDuplexKodeType {
        
        Simplex,
        
        Duplex,
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.18060")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:oio:fjernprint:1.0.0")]
    [System.Xml.Serialization.XmlRootAttribute("TransaktionsStatusKode", Namespace="urn:oio:fjernprint:1.0.0", IsNullable=false)]
    public enum TransaktionsStatusKodeType {
        
        Afsendt,
        
        [System.Xml.Serialization.XmlEnumAttribute("Modtaget Straalfors Connect")]
        ModtagetStraalforsConnect,
        
        Fejlet,
        
        Klar,
        
        [System.Xml.Serialization.XmlEnumAttribute("Afleveret til print og kuvertering")]
        Afleverettilprintogkuvertering,
        
        [System.Xml.Serialization.XmlEnumAttribute("Modtaget Post Danmark")]
        ModtagetPostDanmark,
        
        [System.Xml.Serialization.XmlEnumAttribute("Modtaget Digital Post")]
        ModtagetDigitalPost,
        
        Tilbagekaldt,
        
        [System.Xml.Serialization.XmlEnumAttribute("Opdatering fra Post Danmark")]
        OpdateringfraPostDanmark,
        
        [System.Xml.Serialization.XmlEnumAttribute("Afleveret Digital Post")]
        AfleveretDigitalPost,
    }

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "4.0.30319.18060")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://rep.oio.dk/ebxml/xml/schemas/dkcc/2003/02/13/")]
    public enum _CountryIdentificationSchemeType {
        
        [System.Xml.Serialization.XmlEnumAttribute("iso3166-alpha2")]
        iso3166alpha2,
        
        [System.Xml.Serialization.XmlEnumAttribute("iso3166-alpha3")]
        iso3166alpha3,
        
        [System.Xml.Serialization.XmlEnumAttribute("un-numeric3")]
        unnumeric3,
        
        imk,
    }
}
