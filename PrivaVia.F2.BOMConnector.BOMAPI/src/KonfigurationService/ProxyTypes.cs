// The Konfiguration contract and the data types of the generated Konfiguration proxy, in its
// style. Types whose content no caller reads are empty; the contract holds the one operation
// that is called.
namespace PrivaVia.F2.BOMConnector.BOMAPI.KonfigurationService {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.ServiceModel.ServiceContractAttribute(Namespace="urn:oio:Kombit.BygOgMiljoe.Web.Sagsbehandling.Contracts.Konfiguration:7.0.0", ConfigurationName="KonfigurationService.IKonfiguration")]
    public interface IKonfiguration {
        
        [System.ServiceModel.OperationContractAttribute(Action="urn:oio:Kombit.BygOgMiljoe.Web.Sagsbehandling.Contracts.Konfiguration:7.0.0/IKonfiguration/GetBasisKonfiguration", ReplyAction="urn:oio:Kombit.BygOgMiljoe.Web.Sagsbehandling.Contracts.Konfiguration:7.0.0/IKonfiguration/GetBasisKonfigurationResponse")]
        KonfigurationDataTransferBasisKonfiguration GetBasisKonfiguration();
    }
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="KonfigurationDataTransfer.AktivitetType", Namespace="http://schemas.datacontract.org/2004/07/Kombit.BygOgMiljoe.Web.Sagsbehandling.Contracts.Konfiguration.Version7")]
    public partial class KonfigurationDataTransferAktivitetType : object {
    }
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="KonfigurationDataTransfer.Betingelse", Namespace="http://schemas.datacontract.org/2004/07/Kombit.BygOgMiljoe.Web.Sagsbehandling.Contracts.Konfiguration.Version7")]
    public partial class KonfigurationDataTransferBetingelse : object {
    }
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Name="KonfigurationDataTransfer.DokumentationType", Namespace="http://schemas.datacontract.org/2004/07/Kombit.BygOgMiljoe.Web.Sagsbehandling.Contracts.Konfiguration.Version7")]
    public partial class KonfigurationDataTransferDokumentationType : object {
    }
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="SagStatusArt", Namespace="http://schemas.datacontract.org/2004/07/Kombit.BygOgMiljoe.Web.Sagsbehandling.Contracts.Konfiguration.Version7")]
    public enum SagStatusArt : int {
    }
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="RegelKonfigurationStatus", Namespace="http://schemas.datacontract.org/2004/07/Kombit.BygOgMiljoe.Web.Sagsbehandling.Contracts.Konfiguration.Version7")]
    public enum RegelKonfigurationStatus : int {
    }
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="KonfliktPublikum", Namespace="http://schemas.datacontract.org/2004/07/Kombit.BygOgMiljoe.Web.Sagsbehandling.Contracts.Konfiguration.Version7")]
    public enum KonfliktPublikum : int {
    }
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="KonfliktRapporteringNiveau", Namespace="http://schemas.datacontract.org/2004/07/Kombit.BygOgMiljoe.Web.Sagsbehandling.Contracts.Konfiguration.Version7")]
    public enum KonfliktRapporteringNiveau : int {
    }
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="KonfliktSoegeType", Namespace="http://schemas.datacontract.org/2004/07/Kombit.BygOgMiljoe.Web.Sagsbehandling.Contracts.Konfiguration.Version7")]
    public enum KonfliktSoegeType : int {
    }
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="KonfliktSoegeobjekt", Namespace="http://schemas.datacontract.org/2004/07/Kombit.BygOgMiljoe.Web.Sagsbehandling.Contracts.Konfiguration.Version7")]
    public enum KonfliktSoegeobjekt : int {
    }
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="BehandlingType", Namespace="http://schemas.datacontract.org/2004/07/Kombit.BygOgMiljoe.Web.Sagsbehandling.Contracts.Konfiguration.Version7")]
    public enum BehandlingType : int {
    }
    [System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.Tools.ServiceModel.Svcutil", "2.1.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="KonfigurationDataTransfer.MyndighedPrincip", Namespace="http://schemas.datacontract.org/2004/07/Kombit.BygOgMiljoe.Web.Sagsbehandling.Contracts.Konfiguration.Version7")]
    public enum KonfigurationDataTransferMyndighedPrincip : int {
    }
}
