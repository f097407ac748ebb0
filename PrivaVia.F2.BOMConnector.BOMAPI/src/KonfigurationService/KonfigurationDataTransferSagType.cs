namespace PrivaVia.F2.BOMConnector.BOMAPI.KonfigurationService;

[System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.Runtime.Serialization.DataContractAttribute(Name="KonfigurationDataTransfer.SagType", Namespace="http://schemas.datacontract.org/2004/07/Kombit.BygOgMiljoe.Web.Sagsbehandling" +
    ".Contracts.Konfiguration.Version7")]
public class KonfigurationDataTransferSagType
{
    private KonfigurationService.BehandlingType BehandlingTypeField;
    
    private string DefinitionTekstField;
    
    private System.Nullable<System.Guid> FastMyndighedIdField;
    
    private string InterntNavnField;
    
    private bool IsActiveField;
    
    private KonfigurationService.KonfigurationDataTransferKlassifikation[] KlassifikationerField;
    
    private string KodeField;
    
    private string KvitteringTekstField;
    
    private KonfigurationService.KonfigurationDataTransferMyndighedPrincip MyndighedPrincipField;
    
    private int PrioritetField;
    
    private string ProcesForklaringTekstField;
    
    private System.Guid RegelKonfigurationIdField;
    
    private string SagOmraadeKodeField;
    
    private string VisningNavnField;
    
    [System.Runtime.Serialization.DataMemberAttribute()]
    public KonfigurationService.BehandlingType BehandlingType
    {
        get
        {
            return this.BehandlingTypeField;
        }
        set
        {
            this.BehandlingTypeField = value;
        }
    }
    
    [System.Runtime.Serialization.DataMemberAttribute()]
    public string DefinitionTekst
    {
        get
        {
            return this.DefinitionTekstField;
        }
        set
        {
            this.DefinitionTekstField = value;
        }
    }
    
    [System.Runtime.Serialization.DataMemberAttribute()]
    public System.Nullable<System.Guid> FastMyndighedId
    {
        get
        {
            return this.FastMyndighedIdField;
        }
        set
        {
            this.FastMyndighedIdField = value;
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
    public KonfigurationService.KonfigurationDataTransferKlassifikation[] Klassifikationer
    {
        get
        {
            return this.KlassifikationerField;
        }
        set
        {
            this.KlassifikationerField = value;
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
    public string KvitteringTekst
    {
        get
        {
            return this.KvitteringTekstField;
        }
        set
        {
            this.KvitteringTekstField = value;
        }
    }

    [System.Runtime.Serialization.DataMemberAttribute()]
    public KonfigurationService.KonfigurationDataTransferMyndighedPrincip MyndighedPrincip
    {
        get
        {
            return this.MyndighedPrincipField;
        }
        set
        {
            this.MyndighedPrincipField = value;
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
    public string ProcesForklaringTekst
    {
        get
        {
            return this.ProcesForklaringTekstField;
        }
        set
        {
            this.ProcesForklaringTekstField = value;
        }
    }
    
    [System.Runtime.Serialization.DataMemberAttribute()]
    public System.Guid RegelKonfigurationId
    {
        get
        {
            return this.RegelKonfigurationIdField;
        }
        set
        {
            this.RegelKonfigurationIdField = value;
        }
    }
    
    [System.Runtime.Serialization.DataMemberAttribute()]
    public string SagOmraadeKode
    {
        get
        {
            return this.SagOmraadeKodeField;
        }
        set
        {
            this.SagOmraadeKodeField = value;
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
}
