namespace PrivaVia.F2.BOMConnector.BOMAPI.SagsbehandlingService {
[System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
[System.ServiceModel.ServiceContractAttribute(Namespace="urn:oio:Kombit.BygOgMiljoe.Web.Sagsbehandling.Contracts.SagsbehandlingService:7.0" +
    ".0", ConfigurationName="SagsbehandlingService.ISagsbehandlingService")]
public interface ISagsbehandlingService
{
    
    // CODEGEN: Generating message contract since the wrapped request message is not a simple type.
    [System.ServiceModel.OperationContractAttribute(Action="urn:oio:Kombit.BygOgMiljoe.Web.Sagsbehandling.Contracts.SagsbehandlingService:7.0" +
        ".0/ISagsbehandlingService/LaesAnsoegning", ReplyAction="urn:oio:Kombit.BygOgMiljoe.Web.Sagsbehandling.Contracts.SagsbehandlingService:7.0" +
        ".0/ISagsbehandlingService/LaesAnsoegningResponse")]
    [System.ServiceModel.FaultContractAttribute(typeof(PrivaVia.F2.BOMConnector.BOMAPI.SagsbehandlingService.SikkerhedFaultType), Action="urn:oio:Kombit.BygOgMiljoe.Web.Sagsbehandling.Contracts.SagsbehandlingService:7.0" +
        ".0/ISagsbehandlingService/LaesAnsoegningSikkerhedFaultTypeFault", Name="SikkerhedFaultType", Namespace="urn:oio:Kombit.BygOgMiljoe.Web.Sagsbehandling.Contracts.FaultTypes:2.0")]
    [System.ServiceModel.FaultContractAttribute(typeof(PrivaVia.F2.BOMConnector.BOMAPI.SagsbehandlingService.TransaktionFaultType), Action="urn:oio:Kombit.BygOgMiljoe.Web.Sagsbehandling.Contracts.SagsbehandlingService:7.0" +
        ".0/ISagsbehandlingService/LaesAnsoegningTransaktionFaultTypeFault", Name="TransaktionFaultType", Namespace="urn:oio:Kombit.BygOgMiljoe.Web.Sagsbehandling.Contracts.FaultTypes:2.0")]
    [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(AbstraktDokumentationType))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(KonfliktResultat[]))]
    LaesAnsoegningResponse LaesAnsoegning(LaesAnsoegningRequest request);
    
    // CODEGEN: Generating message contract since the wrapped request message is not a simple type.
    [System.ServiceModel.OperationContractAttribute(Action="urn:oio:Kombit.BygOgMiljoe.Web.Sagsbehandling.Contracts.SagsbehandlingService:7.0" +
        ".0/ISagsbehandlingService/LaesAnsoegning", ReplyAction="urn:oio:Kombit.BygOgMiljoe.Web.Sagsbehandling.Contracts.SagsbehandlingService:7.0" +
        ".0/ISagsbehandlingService/LaesAnsoegningResponse")]
    System.Threading.Tasks.Task<LaesAnsoegningResponse> LaesAnsoegningAsync(LaesAnsoegningRequest request);
    
    // CODEGEN: Generating message contract since the wrapped request message is not a simple type.
    [System.ServiceModel.OperationContractAttribute(Action="urn:oio:Kombit.BygOgMiljoe.Web.Sagsbehandling.Contracts.SagsbehandlingService:7.0" +
        ".0/ISagsbehandlingService/LaesServiceMaalStatistik", ReplyAction="urn:oio:Kombit.BygOgMiljoe.Web.Sagsbehandling.Contracts.SagsbehandlingService:7.0" +
        ".0/ISagsbehandlingService/LaesServiceMaalStatistikResponse")]
    [System.ServiceModel.FaultContractAttribute(typeof(PrivaVia.F2.BOMConnector.BOMAPI.SagsbehandlingService.SikkerhedFaultType), Action="urn:oio:Kombit.BygOgMiljoe.Web.Sagsbehandling.Contracts.SagsbehandlingService:7.0" +
        ".0/ISagsbehandlingService/LaesServiceMaalStatistikSikkerhedFaultTypeFault", Name="SikkerhedFaultType", Namespace="urn:oio:Kombit.BygOgMiljoe.Web.Sagsbehandling.Contracts.FaultTypes:2.0")]
    [System.ServiceModel.FaultContractAttribute(typeof(PrivaVia.F2.BOMConnector.BOMAPI.SagsbehandlingService.TransaktionFaultType), Action="urn:oio:Kombit.BygOgMiljoe.Web.Sagsbehandling.Contracts.SagsbehandlingService:7.0" +
        ".0/ISagsbehandlingService/LaesServiceMaalStatistikTransaktionFaultTypeFault", Name="TransaktionFaultType", Namespace="urn:oio:Kombit.BygOgMiljoe.Web.Sagsbehandling.Contracts.FaultTypes:2.0")]
    [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(AbstraktDokumentationType))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(KonfliktResultat[]))]
    LaesServiceMaalStatistikResponse LaesServiceMaalStatistik(LaesServiceMaalStatistikRequest request);
    
    // CODEGEN: Generating message contract since the wrapped request message is not a simple type.
    [System.ServiceModel.OperationContractAttribute(Action="urn:oio:Kombit.BygOgMiljoe.Web.Sagsbehandling.Contracts.SagsbehandlingService:7.0" +
        ".0/ISagsbehandlingService/LaesServiceMaalStatistik", ReplyAction="urn:oio:Kombit.BygOgMiljoe.Web.Sagsbehandling.Contracts.SagsbehandlingService:7.0" +
        ".0/ISagsbehandlingService/LaesServiceMaalStatistikResponse")]
    System.Threading.Tasks.Task<LaesServiceMaalStatistikResponse> LaesServiceMaalStatistikAsync(LaesServiceMaalStatistikRequest request);
    
    // CODEGEN: Generating message contract since the wrapped request message is not a simple type.
    [System.ServiceModel.OperationContractAttribute(Action="urn:oio:Kombit.BygOgMiljoe.Web.Sagsbehandling.Contracts.SagsbehandlingService:7.0" +
        ".0/ISagsbehandlingService/LaesAnsoegningOversigt", ReplyAction="urn:oio:Kombit.BygOgMiljoe.Web.Sagsbehandling.Contracts.SagsbehandlingService:7.0" +
        ".0/ISagsbehandlingService/LaesAnsoegningOversigtResponse")]
    [System.ServiceModel.FaultContractAttribute(typeof(PrivaVia.F2.BOMConnector.BOMAPI.SagsbehandlingService.SikkerhedFaultType), Action="urn:oio:Kombit.BygOgMiljoe.Web.Sagsbehandling.Contracts.SagsbehandlingService:7.0" +
        ".0/ISagsbehandlingService/LaesAnsoegningOversigtSikkerhedFaultTypeFault", Name="SikkerhedFaultType", Namespace="urn:oio:Kombit.BygOgMiljoe.Web.Sagsbehandling.Contracts.FaultTypes:2.0")]
    [System.ServiceModel.FaultContractAttribute(typeof(PrivaVia.F2.BOMConnector.BOMAPI.SagsbehandlingService.TransaktionFaultType), Action="urn:oio:Kombit.BygOgMiljoe.Web.Sagsbehandling.Contracts.SagsbehandlingService:7.0" +
        ".0/ISagsbehandlingService/LaesAnsoegningOversigtTransaktionFaultTypeFault", Name="TransaktionFaultType", Namespace="urn:oio:Kombit.BygOgMiljoe.Web.Sagsbehandling.Contracts.FaultTypes:2.0")]
    [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(AbstraktDokumentationType))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(KonfliktResultat[]))]
    LaesAnsoegningOversigtResponse LaesAnsoegningOversigt(LaesAnsoegningOversigtRequest request);
    
    // CODEGEN: Generating message contract since the wrapped request message is not a simple type.
    [System.ServiceModel.OperationContractAttribute(Action="urn:oio:Kombit.BygOgMiljoe.Web.Sagsbehandling.Contracts.SagsbehandlingService:7.0" +
        ".0/ISagsbehandlingService/LaesAnsoegningOversigt", ReplyAction="urn:oio:Kombit.BygOgMiljoe.Web.Sagsbehandling.Contracts.SagsbehandlingService:7.0" +
        ".0/ISagsbehandlingService/LaesAnsoegningOversigtResponse")]
    System.Threading.Tasks.Task<LaesAnsoegningOversigtResponse> LaesAnsoegningOversigtAsync(LaesAnsoegningOversigtRequest request);
    
    // CODEGEN: Generating message contract since the wrapped request message is not a simple type.
    [System.ServiceModel.OperationContractAttribute(Action="urn:oio:Kombit.BygOgMiljoe.Web.Sagsbehandling.Contracts.SagsbehandlingService:7.0" +
        ".0/ISagsbehandlingService/BesvarAnsoegning", ReplyAction="urn:oio:Kombit.BygOgMiljoe.Web.Sagsbehandling.Contracts.SagsbehandlingService:7.0" +
        ".0/ISagsbehandlingService/BesvarAnsoegningResponse")]
    [System.ServiceModel.FaultContractAttribute(typeof(PrivaVia.F2.BOMConnector.BOMAPI.SagsbehandlingService.SikkerhedFaultType), Action="urn:oio:Kombit.BygOgMiljoe.Web.Sagsbehandling.Contracts.SagsbehandlingService:7.0" +
        ".0/ISagsbehandlingService/BesvarAnsoegningSikkerhedFaultTypeFault", Name="SikkerhedFaultType", Namespace="urn:oio:Kombit.BygOgMiljoe.Web.Sagsbehandling.Contracts.FaultTypes:2.0")]
    [System.ServiceModel.FaultContractAttribute(typeof(PrivaVia.F2.BOMConnector.BOMAPI.SagsbehandlingService.TransaktionFaultType), Action="urn:oio:Kombit.BygOgMiljoe.Web.Sagsbehandling.Contracts.SagsbehandlingService:7.0" +
        ".0/ISagsbehandlingService/BesvarAnsoegningTransaktionFaultTypeFault", Name="TransaktionFaultType", Namespace="urn:oio:Kombit.BygOgMiljoe.Web.Sagsbehandling.Contracts.FaultTypes:2.0")]
    [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(AbstraktDokumentationType))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(KonfliktResultat[]))]
    BesvarAnsoegningResponse BesvarAnsoegning(BesvarAnsoegningRequest request);
    
    // CODEGEN: Generating message contract since the wrapped request message is not a simple type.
    [System.ServiceModel.OperationContractAttribute(Action="urn:oio:Kombit.BygOgMiljoe.Web.Sagsbehandling.Contracts.SagsbehandlingService:7.0" +
        ".0/ISagsbehandlingService/BesvarAnsoegning", ReplyAction="urn:oio:Kombit.BygOgMiljoe.Web.Sagsbehandling.Contracts.SagsbehandlingService:7.0" +
        ".0/ISagsbehandlingService/BesvarAnsoegningResponse")]
    System.Threading.Tasks.Task<BesvarAnsoegningResponse> BesvarAnsoegningAsync(BesvarAnsoegningRequest request);
    
    // CODEGEN: Generating message contract since the wrapped request message is not a simple type.
    [System.ServiceModel.OperationContractAttribute(Action="urn:oio:Kombit.BygOgMiljoe.Web.Sagsbehandling.Contracts.SagsbehandlingService:7.0" +
        ".0/ISagsbehandlingService/GetSecurityToken", ReplyAction="urn:oio:Kombit.BygOgMiljoe.Web.Sagsbehandling.Contracts.SagsbehandlingService:7.0" +
        ".0/ISagsbehandlingService/GetSecurityTokenResponse")]
    [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(AbstraktDokumentationType))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(KonfliktResultat[]))]
    GetSecurityTokenResponse GetSecurityToken(GetSecurityTokenRequest request);
    
    // CODEGEN: Generating message contract since the wrapped request message is not a simple type.
    [System.ServiceModel.OperationContractAttribute(Action="urn:oio:Kombit.BygOgMiljoe.Web.Sagsbehandling.Contracts.SagsbehandlingService:7.0" +
        ".0/ISagsbehandlingService/GetSecurityToken", ReplyAction="urn:oio:Kombit.BygOgMiljoe.Web.Sagsbehandling.Contracts.SagsbehandlingService:7.0" +
        ".0/ISagsbehandlingService/GetSecurityTokenResponse")]
    System.Threading.Tasks.Task<GetSecurityTokenResponse> GetSecurityTokenAsync(GetSecurityTokenRequest request);
    
    // CODEGEN: Generating message contract since the wrapped request message is not a simple type.
    [System.ServiceModel.OperationContractAttribute(Action="urn:oio:Kombit.BygOgMiljoe.Web.Sagsbehandling.Contracts.SagsbehandlingService:7.0" +
        ".0/ISagsbehandlingService/OpdaterSagServiceMaal", ReplyAction="urn:oio:Kombit.BygOgMiljoe.Web.Sagsbehandling.Contracts.SagsbehandlingService:7.0" +
        ".0/ISagsbehandlingService/OpdaterSagServiceMaalResponse")]
    [System.ServiceModel.XmlSerializerFormatAttribute(SupportFaults=true)]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(AbstraktDokumentationType))]
    [System.ServiceModel.ServiceKnownTypeAttribute(typeof(KonfliktResultat[]))]
    OpdaterSagServiceMaalResponse OpdaterSagServiceMaal(OpdaterSagServiceMaalRequest request);
    
    // CODEGEN: Generating message contract since the wrapped request message is not a simple type.
    [System.ServiceModel.OperationContractAttribute(Action="urn:oio:Kombit.BygOgMiljoe.Web.Sagsbehandling.Contracts.SagsbehandlingService:7.0" +
        ".0/ISagsbehandlingService/OpdaterSagServiceMaal", ReplyAction="urn:oio:Kombit.BygOgMiljoe.Web.Sagsbehandling.Contracts.SagsbehandlingService:7.0" +
        ".0/ISagsbehandlingService/OpdaterSagServiceMaalResponse")]
    System.Threading.Tasks.Task<OpdaterSagServiceMaalResponse> OpdaterSagServiceMaalAsync(OpdaterSagServiceMaalRequest request);
}
}
