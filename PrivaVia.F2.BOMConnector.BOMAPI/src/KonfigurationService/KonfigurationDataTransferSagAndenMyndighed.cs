namespace PrivaVia.F2.BOMConnector.BOMAPI.KonfigurationService;

[System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.Runtime.Serialization.DataContractAttribute(Name="KonfigurationDataTransfer.SagAndenMyndighed", Namespace="http://schemas.datacontract.org/2004/07/Kombit.BygOgMiljoe.Web.Sagsbehandling" +
    ".Contracts.Konfiguration.Version7")]
public class KonfigurationDataTransferSagAndenMyndighed
{
    private string InterntNavnField;
    
    private bool IsActiveField;
    
    private string KodeField;
    
    private int PrioritetField;
    
    private string VisningNavnField;
    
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
