/*
 * Holds a flag's external id, its color, and its integer priority.
 */
namespace PrivaVia.Cabinet.Server.Server.ApprovalProcess.v2;

public class SecretariatPriorityFlag
{
    public string? FlagExternalId { get; set; }
    public string? Color { get; set; }
    public int Priority { get; set; }
}
