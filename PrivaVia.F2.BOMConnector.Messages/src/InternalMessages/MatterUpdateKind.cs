/*
 * Matter update state; InProgress is 0, so an unset field reads as InProgress.
 */
namespace PrivaVia.F2.BOMConnector.Messages.InternalMessages
{
    public enum MatterUpdateKind
    {
        InProgress,
        Failed,
        Succeeded
    }
} 
