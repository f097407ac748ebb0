// A small replacement for CuttingEdge.Conditions, written from the project's calls.
using System;
using System.Collections;
using System.Collections.Generic;

namespace CuttingEdge.Conditions
{
    /// <summary>
    /// The checks. Each returns the validator so that checks chain, and throws on failure:
    /// ArgumentNullException for a missing value, ArgumentOutOfRangeException for a value or
    /// length out of range, and ArgumentException for any other failed check.
    /// </summary>
    public static class ValidatorExtensions
    {
        public static ConditionValidator<T> IsNotNull<T>(this ConditionValidator<T> validator)
        {
            return IsNotNull(validator, validator.ArgumentName + " should not be null.");
        }

        public static ConditionValidator<T> IsNotNull<T>(this ConditionValidator<T> validator, string conditionDescription)
        {
            if (validator.Value == null)
                throw new ArgumentNullException(validator.ArgumentName, conditionDescription);
            return validator;
        }

        public static ConditionValidator<T> IsNull<T>(this ConditionValidator<T> validator)
        {
            if (validator.Value != null)
                throw new ArgumentException(validator.ArgumentName + " should be null.", validator.ArgumentName);
            return validator;
        }

        public static ConditionValidator<string> IsNotEmpty(this ConditionValidator<string> validator)
        {
            IsNotNull(validator);
            if (validator.Value.Length == 0)
                throw new ArgumentException(validator.ArgumentName + " should not be empty.", validator.ArgumentName);
            return validator;
        }

        public static ConditionValidator<T> IsNotEmpty<T>(this ConditionValidator<T> validator) where T : IEnumerable
        {
            IsNotNull(validator);
            if (!validator.Value.GetEnumerator().MoveNext())
                throw new ArgumentException(validator.ArgumentName + " should not be empty.", validator.ArgumentName);
            return validator;
        }

        public static ConditionValidator<string> IsNotNullOrEmpty(this ConditionValidator<string> validator)
        {
            return IsNotEmpty(validator);
        }

        public static ConditionValidator<string> IsNotNullOrWhiteSpace(this ConditionValidator<string> validator)
        {
            IsNotNull(validator);
            if (string.IsNullOrWhiteSpace(validator.Value))
                throw new ArgumentException(validator.ArgumentName + " should not be empty or white space.", validator.ArgumentName);
            return validator;
        }

        public static ConditionValidator<T> HasLength<T>(this ConditionValidator<T> validator, int length) where T : IEnumerable
        {
            IsNotNull(validator);
            var count = 0;
            foreach (var item in validator.Value)
                count++;
            if (count != length)
                throw new ArgumentException(validator.ArgumentName + " should have a length of " + length + ", but has " + count + ".", validator.ArgumentName);
            return validator;
        }

        public static ConditionValidator<string> IsShorterThan(this ConditionValidator<string> validator, int maxLength)
        {
            var length = validator.Value?.Length ?? 0;
            if (length >= maxLength)
                throw new ArgumentOutOfRangeException(validator.ArgumentName, validator.Value, validator.ArgumentName + " should be shorter than " + maxLength + " characters.");
            return validator;
        }

        public static ConditionValidator<T> IsGreaterThan<T>(this ConditionValidator<T> validator, T minValue)
        {
            return InRange(validator, Comparer<T>.Default.Compare(validator.Value, minValue) > 0, "greater than", minValue);
        }

        public static ConditionValidator<T> IsGreaterOrEqual<T>(this ConditionValidator<T> validator, T minValue)
        {
            return InRange(validator, Comparer<T>.Default.Compare(validator.Value, minValue) >= 0, "greater than or equal to", minValue);
        }

        public static ConditionValidator<T> IsLessOrEqual<T>(this ConditionValidator<T> validator, T maxValue)
        {
            return InRange(validator, Comparer<T>.Default.Compare(validator.Value, maxValue) <= 0, "less than or equal to", maxValue);
        }

        public static ConditionValidator<T> IsEqualTo<T>(this ConditionValidator<T> validator, T value)
        {
            if (!EqualityComparer<T>.Default.Equals(validator.Value, value))
                throw new ArgumentException(validator.ArgumentName + " should be equal to " + value + ".", validator.ArgumentName);
            return validator;
        }

        public static ConditionValidator<bool> IsTrue(this ConditionValidator<bool> validator)
        {
            if (!validator.Value)
                throw new ArgumentException(validator.ArgumentName + " should be true.", validator.ArgumentName);
            return validator;
        }

        public static ConditionValidator<T> IsOfType<T>(this ConditionValidator<T> validator, Type type)
        {
            if (!type.IsInstanceOfType(validator.Value))
                throw new ArgumentException(validator.ArgumentName + " should be of type " + type.FullName + ".", validator.ArgumentName);
            return validator;
        }

        public static ConditionValidator<T> Evaluate<T>(this ConditionValidator<T> validator, Func<T, bool> predicate)
        {
            if (!predicate(validator.Value))
                throw new ArgumentException(validator.ArgumentName + " should pass the evaluation.", validator.ArgumentName);
            return validator;
        }

        private static ConditionValidator<T> InRange<T>(ConditionValidator<T> validator, bool inRange, string relation, T bound)
        {
            if (!inRange)
                throw new ArgumentOutOfRangeException(validator.ArgumentName, validator.Value, validator.ArgumentName + " should be " + relation + " " + bound + ".");
            return validator;
        }
    }
}
