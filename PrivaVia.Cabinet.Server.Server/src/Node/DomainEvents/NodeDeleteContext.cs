/*
 * The kind of node a delete concerns; Unknown is 0 and so is the default value.
 */
namespace PrivaVia.Cabinet.Server.Server.Node.DomainEvents
{
    public enum NodeDeleteContext
    {
        Unknown,
        Case,
        Dossier
    }
}
