// A small replacement for StringTokenFormatter, written from the project's calls.
namespace StringTokenFormatter
{
    /// <summary>The text that opens and closes a token, and the escaped form of the opening text.</summary>
    public interface ITokenMarkers
    {
        string StartToken { get; }

        string EndToken { get; }

        string StartTokenEscaped { get; }
    }
}
