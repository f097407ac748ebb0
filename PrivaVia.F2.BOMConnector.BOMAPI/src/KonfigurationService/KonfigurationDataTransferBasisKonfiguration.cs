namespace PrivaVia.F2.BOMConnector.BOMAPI.KonfigurationService;

[System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.Runtime.Serialization.DataContractAttribute(Name="KonfigurationDataTransfer.BasisKonfiguration", Namespace="http://schemas.datacontract.org/2004/07/Kombit.BygOgMiljoe.Web.Sagsbehandling" +
    ".Contracts.Konfiguration.Version7")]
public class KonfigurationDataTransferBasisKonfiguration
{
    private KonfigurationService.KonfigurationDataTransferFristNotifikationProfil[] FristNotifikationProfilerField;
    
    private KonfigurationService.KonfigurationDataTransferKonfliktGruppe[] KonfliktGrupperField;
    
    private KonfigurationService.KonfigurationDataTransferKort[] KortField;
    
    private KonfigurationService.KonfigurationDataTransferSagAndenMyndighed[] SagAndenMyndighedField;
    
    private KonfigurationService.KonfigurationDataTransferSagFase[] SagFaserField;
    
    private KonfigurationService.KonfigurationDataTransferSagOmraade[] SagOmraaderField;
    
    private KonfigurationService.KonfigurationDataTransferSagServiceMaal[] SagServiceMaalField;
    
    private KonfigurationService.KonfigurationDataTransferSagStatusType[] SagStatusTyperField;

    [System.Runtime.Serialization.DataMemberAttribute()]
    public KonfigurationService.KonfigurationDataTransferFristNotifikationProfil[] FristNotifikationProfiler
    {
        get
        {
            return this.FristNotifikationProfilerField;
        }
        set
        {
            this.FristNotifikationProfilerField = value;
        }
    }
    
    [System.Runtime.Serialization.DataMemberAttribute()]
    public KonfigurationService.KonfigurationDataTransferKonfliktGruppe[] KonfliktGrupper
    {
        get
        {
            return this.KonfliktGrupperField;
        }
        set
        {
            this.KonfliktGrupperField = value;
        }
    }
    
    [System.Runtime.Serialization.DataMemberAttribute()]
    public KonfigurationService.KonfigurationDataTransferKort[] Kort
    {
        get
        {
            return this.KortField;
        }
        set
        {
            this.KortField = value;
        }
    }
    
    [System.Runtime.Serialization.DataMemberAttribute()]
    public KonfigurationService.KonfigurationDataTransferSagAndenMyndighed[] SagAndenMyndighed
    {
        get
        {
            return this.SagAndenMyndighedField;
        }
        set
        {
            this.SagAndenMyndighedField = value;
        }
    }
    
    [System.Runtime.Serialization.DataMemberAttribute()]
    public KonfigurationService.KonfigurationDataTransferSagFase[] SagFaser
    {
        get
        {
            return this.SagFaserField;
        }
        set
        {
            this.SagFaserField = value;
        }
    }
    
    [System.Runtime.Serialization.DataMemberAttribute()]
    public KonfigurationService.KonfigurationDataTransferSagOmraade[] SagOmraader
    {
        get
        {
            return this.SagOmraaderField;
        }
        set
        {
            this.SagOmraaderField = value;
        }
    }
    
    [System.Runtime.Serialization.DataMemberAttribute()]
    public KonfigurationService.KonfigurationDataTransferSagServiceMaal[] SagServiceMaal
    {
        get
        {
            return this.SagServiceMaalField;
        }
        set
        {
            this.SagServiceMaalField = value;
        }
    }
    
    [System.Runtime.Serialization.DataMemberAttribute()]
    public KonfigurationService.KonfigurationDataTransferSagStatusType[] SagStatusTyper
    {
        get
        {
            return this.SagStatusTyperField;
        }
        set
        {
            this.SagStatusTyperField = value;
        }
    }
}
