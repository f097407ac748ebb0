namespace PrivaVia.F2.BOMConnector.BOMAPI.SagsbehandlingService {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:oio:kombit:bygogmiljoe:regelkonfiguration:1.0.0")]
    public enum DokumentationFormType {
        
        Orientering,
        
        Redegoerelse,
        
        MatrikelUdpegning,
        
        BygningUdpegning,
        
        EnhedUdpegning,
        
        Indtegning,
        
        Tilladelse,
        
        Formular,
        
        Listepunkt,
        
        Vilkaar,
        
        Variant,
        
        VirksomhedUdpegning,
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:oio:kombit:bygogmiljoe:sagobjekt:1.0.0", IncludeInSchema=false)]
    public enum ItemChoiceType {
        
        Bygning,
        
        Enhed,
        
        Matrikel,
        
        Skitse,
        
        SupplerendeSkitse,
    }
}
