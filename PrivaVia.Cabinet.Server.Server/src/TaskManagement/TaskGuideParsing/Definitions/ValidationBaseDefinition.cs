/*
 * Abstract base for validation entries; each subclass checks itself against CheckArgs and builds a
 * StateValidation for the given context.
 */
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideValidating;
using PrivaVia.Product.F2.Common.TaskManagement;
using System.Xml.Serialization;
using PrivaVia.F2.UIRules.Utility.ExpressionConversion;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Definitions
{
    public abstract class ValidationBaseDefinition
    {
        public abstract void Check(CheckArgs args);

        public abstract StateValidation CreateStateValidation(StateValidationContextEnum context);
    }
}
