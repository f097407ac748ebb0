// A small replacement for CuttingEdge.Conditions, written from the project's calls.
namespace CuttingEdge.Conditions
{
    /// <summary>Entry point of the checks: Condition.Requires(value, "name").IsNotNull()...</summary>
    public static class Condition
    {
        public static ConditionValidator<T> Requires<T>(T value, string argumentName = "value")
        {
            return new ConditionValidator<T>(value, argumentName);
        }
    }
}
