namespace PrivaVia.F2.BOMConnector.BOMAPI.KonfigurationService;

[System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.Runtime.Serialization.DataContractAttribute(Name="KonfigurationDataTransfer.Klassifikation", Namespace="http://schemas.datacontract.org/2004/07/Kombit.BygOgMiljoe.Web.Sagsbehandling" +
    ".Contracts.Konfiguration.Version7")]
public class KonfigurationDataTransferKlassifikation
{
    private bool IsActiveField;
    
    private string KlasseKodeField;
    
    private string KlassifikationFacetKodeField;
    
    private string KlassifikationSystemKodeField;
    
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
    public string KlasseKode
    {
        get
        {
            return this.KlasseKodeField;
        }
        set
        {
            this.KlasseKodeField = value;
        }
    }
    
    [System.Runtime.Serialization.DataMemberAttribute()]
    public string KlassifikationFacetKode
    {
        get
        {
            return this.KlassifikationFacetKodeField;
        }
        set
        {
            this.KlassifikationFacetKodeField = value;
        }
    }
    
    [System.Runtime.Serialization.DataMemberAttribute()]
    public string KlassifikationSystemKode
    {
        get
        {
            return this.KlassifikationSystemKodeField;
        }
        set
        {
            this.KlassifikationSystemKodeField = value;
        }
    }
}
