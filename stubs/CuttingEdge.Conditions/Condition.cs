// A small replacement for CuttingEdge.Conditions, written from the project's calls.
namespace CuttingEdge.Conditions
{
    /// <summary>Entry point of the checks: Condition.Requires(value, "name") or value.Requires("name"), then .IsNotNull()...</summary>
    public static class Condition
    {
        public static ConditionValidator<T> Requires<T>(this T value, string argumentName = "value")
        {
            return new ConditionValidator<T>(value, argumentName);
        }
    }
}
