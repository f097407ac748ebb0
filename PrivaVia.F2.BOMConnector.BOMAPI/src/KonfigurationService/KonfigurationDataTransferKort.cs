namespace PrivaVia.F2.BOMConnector.BOMAPI.KonfigurationService;

[System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.Runtime.Serialization.DataContractAttribute(Name="KonfigurationDataTransfer.Kort", Namespace="http://schemas.datacontract.org/2004/07/Kombit.BygOgMiljoe.Web.Sagsbehandling.C" +
    "ontracts.Konfiguration.Version7")]
public class KonfigurationDataTransferKort
{
    private string CopyrightField;
    
    private string DataKildeKodeField;
    
    private string ForbeholdField;
    
    private string InterntNavnField;
    
    private bool IsActiveField;
    
    private System.Nullable<float> MaxZoomField;
    
    private System.Nullable<float> MinZoomField;
    
    private bool SnapAktivField;
    
    private string VisningNavnField;
    
    private KonfigurationService.WfsAttributes WfsField;
    
    private KonfigurationService.WmsAttributes WmsField;
    
    private string KodeField;
    
    [System.Runtime.Serialization.DataMemberAttribute()]
    public string Copyright
    {
        get
        {
            return this.CopyrightField;
        }
        set
        {
            this.CopyrightField = value;
        }
    }
    
    [System.Runtime.Serialization.DataMemberAttribute()]
    public string DataKildeKode
    {
        get
        {
            return this.DataKildeKodeField;
        }
        set
        {
            this.DataKildeKodeField = value;
        }
    }
    
    [System.Runtime.Serialization.DataMemberAttribute()]
    public string Forbehold
    {
        get
        {
            return this.ForbeholdField;
        }
        set
        {
            this.ForbeholdField = value;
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
    public System.Nullable<float> MaxZoom
    {
        get
        {
            return this.MaxZoomField;
        }
        set
        {
            this.MaxZoomField = value;
        }
    }
    
    [System.Runtime.Serialization.DataMemberAttribute()]
    public System.Nullable<float> MinZoom
    {
        get
        {
            return this.MinZoomField;
        }
        set
        {
            this.MinZoomField = value;
        }
    }
    
    [System.Runtime.Serialization.DataMemberAttribute()]
    public bool SnapAktiv
    {
        get
        {
            return this.SnapAktivField;
        }
        set
        {
            this.SnapAktivField = value;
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
    public KonfigurationService.WfsAttributes Wfs
    {
        get
        {
            return this.WfsField;
        }
        set
        {
            this.WfsField = value;
        }
    }
    
    [System.Runtime.Serialization.DataMemberAttribute()]
    public KonfigurationService.WmsAttributes Wms
    {
        get
        {
            return this.WmsField;
        }
        set
        {
            this.WmsField = value;
        }
    }
    
    [System.Runtime.Serialization.DataMemberAttribute(Order=11)]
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
}
