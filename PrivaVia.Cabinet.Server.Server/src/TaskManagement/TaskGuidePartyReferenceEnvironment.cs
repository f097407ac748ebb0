/*
 * Bundles what a party reference needs for evaluation: the ids, the current user, expression
 * identifiers, method, class and reference-type repositories, the calculation environment and
 * merge data. ExtractValue turns a stored string into a typed value according to its evaluation
 * type. Expressions are parsed, evaluated against CalculationEnvironment and type-checked. Merge
 * text is merged with MergeData, and literal values are used as they are. String results are then
 * parsed to long or kept as string, and empty input or an empty merged string yields default(T).
 */
using System;
using System.Collections;
using System.Collections.Generic;
using PrivaVia.Cabinet.Server.Server.TaskManagement.Utility;
using PrivaVia.F2.UIRules.Utility;
using PrivaVia.F2.UIRules.Utility.Methods;
using PrivaVia.F2.UIRules.Utility.Types;
using PrivaVia.Product.F2.Common;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement
{
    public class TaskGuidePartyReferenceEnvironment
    {
        public long TaskGuideId { get; private set; }
        public long TaskGuideInstanceId { get; private set; }
        public IIdentifierDeclarations Identifiers { get; private set; }
        /// <summary>
        /// The variable values that parsed expressions are evaluated against in ExtractValue.
        /// </summary>
        public IReadOnlyDictionary<string, object> CalculationEnvironment { get; private set; }
        public IMethodRepository Methods { get; private set; }
        public IClassTypeRepository Classes { get; private set; }
        /// <summary>
        /// Unlike the other properties this one has a public setter, so it can be replaced after
        /// construction; ExtractValue reads whatever value it holds at call time.
        /// </summary>
        public IReferenceTypeRepository ReferenceTypes { get; set; }
        /// <summary>
        /// Source of the values substituted when a MergeText reference is merged.
        /// </summary>
        public Hashtable MergeData { get; private set; }
        public EsdhUserInfo CurrentUser { get; private set; }

        public TaskGuidePartyReferenceEnvironment(
            long taskGuideId,
            long taskGuideInstanceId,
            IIdentifierDeclarations identifiers,
            IReadOnlyDictionary<string, object> env,
            IMethodRepository methods,
            IClassTypeRepository classes,
            IReferenceTypeRepository referenceTypes,
            Hashtable mergeData,
            EsdhUserInfo currentUser)
        {
            this.TaskGuideId = taskGuideId;
            this.TaskGuideInstanceId = taskGuideInstanceId;
            this.Identifiers = identifiers;
            this.CalculationEnvironment = env;
            this.Methods = methods;
            this.Classes = classes;
            this.ReferenceTypes = referenceTypes;
            this.MergeData = mergeData;
            this.CurrentUser = currentUser;
        }

        public T ExtractValue<T>(string value, TaskGuidePartyReferenceEvaluationEnum type, string name)
        {
            if (string.IsNullOrEmpty(value))
            {
                // Null or empty input returns default(T) before the evaluation type is checked, so
                // even an unsupported type does not throw here.
                return default;
            }

            var expectedType = typeof(T);

            if (expectedType.IsGenericType)
            {
                // The first generic argument of T becomes the expected type. For long? the checks
                // below compare against long.
                expectedType = expectedType.GenericTypeArguments[0];
            }

            object extractedValue;

            if (type == TaskGuidePartyReferenceEvaluationEnum.Expression)
            {
                var expression = ExpressionParser.ParseAndConvert(
                    value,
                    PrivaVia.Product.F2.Common.TaskManagement.TaskGuideExpressionConversion.TaskGuideExpressionConverterSettings,
                    Identifiers,
                    Methods,
                    Classes,
                    this.ReferenceTypes);

                extractedValue = expression.Evaluate(this.CalculationEnvironment);

                // The comparison is on the exact runtime type with no conversion. For example, an
                // expression yielding an int when T is long? raises a ValidationException that
                // names the field. A null result skips the check.
                if (extractedValue != null)
                {
                    if (extractedValue.GetType() != expectedType)
                    {
                        throw new ErrorHandling.ValidationException($"Invalid type for {name} in party reference. Expected type '{expectedType.Name}' - got '{extractedValue.GetType().Name}'.");
                    }
                }
            }
            else if (type == TaskGuidePartyReferenceEvaluationEnum.MergeText)
            {
                extractedValue = StringUtility.TextMerge.Merge(value, this.MergeData);
            }
            else if (type == TaskGuidePartyReferenceEvaluationEnum.Value)
            {
                extractedValue = value;
            }
            else
            {
                throw new NotImplementedException();
            }

            // Only string results are parsed; expression results go straight to the final cast.
            if (type == TaskGuidePartyReferenceEvaluationEnum.MergeText || type == TaskGuidePartyReferenceEvaluationEnum.Value)
            {
                // For example, a merge that produces an empty string returns null for long? and 0
                // for long.
                if (string.IsNullOrEmpty((string)extractedValue))
                {
                    return default;
                }

                if (expectedType == typeof(long))
                {
                    // For example, "42" becomes 42L, while "4x" raises a ValidationException
                    // quoting the value and the field name.
                    if (!long.TryParse((string)extractedValue, out long e))
                    {
                        throw new ErrorHandling.ValidationException($"Invalid value for {name} in party reference. Expected integer value - got '{extractedValue}'.");
                    }

                    extractedValue = e;
                }
                else if (expectedType == typeof(string))
                {
                }
                else
                {
                    // Any target type other than long or string throws for MergeText and Value
                    // references.
                    throw new NotImplementedException();
                }
            }

            // A boxed long unboxes into either long or long?, and a string casts to string.
            return (T)extractedValue;
        }
    }
}
