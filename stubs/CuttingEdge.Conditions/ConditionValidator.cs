// A small replacement for CuttingEdge.Conditions, written from the project's calls.
namespace CuttingEdge.Conditions
{
    /// <summary>The value under test and its argument name; the checks are in ValidatorExtensions.</summary>
    public class ConditionValidator<T>
    {
        public readonly T Value;
        public readonly string ArgumentName;

        public ConditionValidator(T value, string argumentName)
        {
            Value = value;
            ArgumentName = argumentName;
        }
    }
}
