namespace PrivaVia.Cabinet.Server.Server.ApprovalProcess
{
    public partial class ApprovalProcessService
    {
    }
}
