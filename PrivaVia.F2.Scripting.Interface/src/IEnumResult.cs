/*
 * Extends the code-only enum reference with a nullable Id and a Title.
 */
namespace PrivaVia.F2.Scripting.Interface
{
    public interface IEnumResult : IEnumReferenceResult
    {
        long? Id { get; }
        string Title { get; }
    }
}
