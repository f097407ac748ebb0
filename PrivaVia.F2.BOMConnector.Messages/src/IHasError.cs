/*
 * Failure flag shared by most reply types here, letting one check serve each of them.
 */
namespace PrivaVia.F2.BOMConnector.Messages
{
    public interface IHasError
    {
        bool HasError { get; set; }
    }
}
