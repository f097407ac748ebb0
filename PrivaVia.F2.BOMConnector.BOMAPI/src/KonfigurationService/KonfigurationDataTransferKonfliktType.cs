namespace PrivaVia.F2.BOMConnector.BOMAPI.KonfigurationService;

[System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.Runtime.Serialization.DataContractAttribute(Name="KonfigurationDataTransfer.KonfliktType", Namespace="http://schemas.datacontract.org/2004/07/Kombit.BygOgMiljoe.Web.Sagsbehandling" +
    ".Contracts.Konfiguration.Version7")]
public class KonfigurationDataTransferKonfliktType
{
    private float BufferField;
    
    private string FormaalField;
    
    private string InformationHtmlField;
    
    private string IngenKonflikterTekstField;
    
    private string InterntNavnField;
    
    private bool IsActiveField;
    
    private string KodeField;
    
    private string KonfliktGruppeKodeField;
    
    private string KonfliktVejledningTekstField;
    
    private string KortKodeField;
    
    private string MyndighedCvrNummerField;
    
    private int PrioritetField;
    
    private KonfigurationService.KonfliktPublikum PublikumField;
    
    private KonfigurationService.KonfliktRapporteringNiveau RapporteringRegelField;
    
    private KonfigurationService.KonfliktSoegeType SoegeTypeField;
    
    private KonfigurationService.KonfliktSoegeobjekt SoegeobjektField;
    
    private string VariablesField;
    
    private string VisningNavnField;
    
    private string WfsFilterUdsagnField;
    
    [System.Runtime.Serialization.DataMemberAttribute()]
    public float Buffer
    {
        get
        {
            return this.BufferField;
        }
        set
        {
            this.BufferField = value;
        }
    }
    
    [System.Runtime.Serialization.DataMemberAttribute()]
    public string Formaal
    {
        get
        {
            return this.FormaalField;
        }
        set
        {
            this.FormaalField = value;
        }
    }
    
    [System.Runtime.Serialization.DataMemberAttribute()]
    public string InformationHtml
    {
        get
        {
            return this.InformationHtmlField;
        }
        set
        {
            this.InformationHtmlField = value;
        }
    }
    
    [System.Runtime.Serialization.DataMemberAttribute()]
    public string IngenKonflikterTekst
    {
        get
        {
            return this.IngenKonflikterTekstField;
        }
        set
        {
            this.IngenKonflikterTekstField = value;
        }
    }
    
    [System.Runtime.Serialization.DataMemberAttribute()]
    public string InterntNavn
    {
        get
        {
            return this.InterntNavnField;
        }
        set
        {
            this.InterntNavnField = value;
        }
    }
    
    [System.Runtime.Serialization.DataMemberAttribute()]
    public bool IsActive
    {
        get
        {
            return this.IsActiveField;
        }
        set
        {
            this.IsActiveField = value;
        }
    }
    
    [System.Runtime.Serialization.DataMemberAttribute()]
    public string Kode
    {
        get
        {
            return this.KodeField;
        }
        set
        {
            this.KodeField = value;
        }
    }
    
    [System.Runtime.Serialization.DataMemberAttribute()]
    public string KonfliktGruppeKode
    {
        get
        {
            return this.KonfliktGruppeKodeField;
        }
        set
        {
            this.KonfliktGruppeKodeField = value;
        }
    }
    
    [System.Runtime.Serialization.DataMemberAttribute()]
    public string KonfliktVejledningTekst
    {
        get
        {
            return this.KonfliktVejledningTekstField;
        }
        set
        {
            this.KonfliktVejledningTekstField = value;
        }
    }
    
    [System.Runtime.Serialization.DataMemberAttribute()]
    public string KortKode
    {
        get
        {
            return this.KortKodeField;
        }
        set
        {
            this.KortKodeField = value;
        }
    }
    
    [System.Runtime.Serialization.DataMemberAttribute()]
    public string MyndighedCvrNummer
    {
        get
        {
            return this.MyndighedCvrNummerField;
        }
        set
        {
            this.MyndighedCvrNummerField = value;
        }
    }
    
    [System.Runtime.Serialization.DataMemberAttribute()]
    public int Prioritet
    {
        get
        {
            return this.PrioritetField;
        }
        set
        {
            this.PrioritetField = value;
        }
    }

    [System.Runtime.Serialization.DataMemberAttribute()]
    public KonfigurationService.KonfliktPublikum Publikum
    {
        get
        {
            return this.PublikumField;
        }
        set
        {
            this.PublikumField = value;
        }
    }
    
    [System.Runtime.Serialization.DataMemberAttribute()]
    public KonfigurationService.KonfliktRapporteringNiveau RapporteringRegel
    {
        get
        {
            return this.RapporteringRegelField;
        }
        set
        {
            this.RapporteringRegelField = value;
        }
    }
    
    [System.Runtime.Serialization.DataMemberAttribute()]
    public KonfigurationService.KonfliktSoegeType SoegeType
    {
        get
        {
            return this.SoegeTypeField;
        }
        set
        {
            this.SoegeTypeField = value;
        }
    }
    
    [System.Runtime.Serialization.DataMemberAttribute()]
    public KonfigurationService.KonfliktSoegeobjekt Soegeobjekt
    {
        get
        {
            return this.SoegeobjektField;
        }
        set
        {
            this.SoegeobjektField = value;
        }
    }
    
    [System.Runtime.Serialization.DataMemberAttribute()]
    public string Variables
    {
        get
        {
            return this.VariablesField;
        }
        set
        {
            this.VariablesField = value;
        }
    }
    
    [System.Runtime.Serialization.DataMemberAttribute()]
    public string VisningNavn
    {
        get
        {
            return this.VisningNavnField;
        }
        set
        {
            this.VisningNavnField = value;
        }
    }
    
    [System.Runtime.Serialization.DataMemberAttribute()]
    public string WfsFilterUdsagn
    {
        get
        {
            return this.WfsFilterUdsagnField;
        }
        set
        {
            this.WfsFilterUdsagnField = value;
        }
    }
}
