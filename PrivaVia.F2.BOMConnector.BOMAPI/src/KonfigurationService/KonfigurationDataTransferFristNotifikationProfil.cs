namespace PrivaVia.F2.BOMConnector.BOMAPI.KonfigurationService;

[System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.Runtime.Serialization.DataContractAttribute(Name="KonfigurationDataTransfer.FristNotifikationProfil", Namespace="http://schemas.datacontract.org/2004/07/Kombit.BygOgMiljoe.Web.Sagsbehandling" +
    ".Contracts.Konfiguration.Version7")]
public class KonfigurationDataTransferFristNotifikationProfil
{
    private int[] FristerField;
    
    private bool IsActiveField;
    
    private bool IsDefaultField;
    
    private string KodeField;
    
    private string NavnField;
    
    [System.Runtime.Serialization.DataMemberAttribute()]
    public int[] Frister
    {
        get
        {
            return this.FristerField;
        }
        set
        {
            this.FristerField = value;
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
    public bool IsDefault
    {
        get
        {
            return this.IsDefaultField;
        }
        set
        {
            this.IsDefaultField = value;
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
    public string Navn
    {
        get
        {
            return this.NavnField;
        }
        set
        {
            this.NavnField = value;
        }
    }
}
