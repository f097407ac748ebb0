/*
 * Decides whether a conditional validation applies by reading each named property of an object as
 * a bool through ReflectionHelper. The context overloads take the object from ObjectInstance,
 * single names are wrapped in arrays, and every overload ends in the array version.
 */
using System.ComponentModel.DataAnnotations;

using PrivaVia.Utility;

namespace PrivaVia.F2.SelfService.Common.Validation
{
	public static class ValidationUtility
	{
		public static bool IsActiveValidation(ValidationContext context, string dependsOn)
		{
			object instance = context.ObjectInstance;
			return IsActiveValidation(instance, new string[] { dependsOn });
		}

		public static bool IsActiveValidation(ValidationContext context, string[] dependsOn)
		{
			object instance = context.ObjectInstance;
			return IsActiveValidation(instance, dependsOn);
		}

		public static bool IsActiveValidation(object instance, string dependsOn, bool isOptional = false, bool defaultValue = false)
		{
			return IsActiveValidation(instance, new string[] { dependsOn }, isOptional, defaultValue);
		}

		public static bool IsActiveValidation(object instance, string[] dependsOn, bool isOptional = false, bool defaultValue = false)
		{
			// Stops at the first false flag. An empty array returns true, so the dependent check
			// runs.
			foreach(string dependentField in dependsOn)
			{
				// isOptional and defaultValue are passed unchanged to ReadValue.
				bool dependsOnValue = ReflectionHelper.ReadValue<bool>(instance, dependentField, isOptional, defaultValue);

				if(!dependsOnValue)
				{
					return false;
				}
			}

			return true;
		}
	}
}
