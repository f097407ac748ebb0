/*
 * Internal contract for definitions that hold validations and a Check step, plus the case relation
 * kinds, where None is 0 and the default.
 */
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideValidating;
using System.Collections.Generic;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Definitions
{
    internal interface IHaveValidationContext
    {
        List<ValidationBaseDefinition> Validations { get; set; }
        void Check(CheckArgs args);
    }

    public enum CaseRelationTypeEnum
    {
        None,
        Related,
        Child,
        Parent
    }
}
