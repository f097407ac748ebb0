using System;
using PrivaVia.Database;
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common.TaskManagement;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement
{
    /// <summary>
    /// One stored validator of a task guide: a condition and the message shown when it fails. The
    /// condition is computed by the anonymous variable of the same expression, which also ties the
    /// validator to its guide (TaskGuideStateValidator relation).
    /// </summary>
    [Relation("TaskGuideStateValidator")]
    public class StateValidator
    {
        [Mapping(Field.PrimaryKey, PrimaryKeyAutoIncrement = true)]
        public long Id { get; protected set; }

        public long TaskGuideVariable_Id { get; protected set; }

        /// <summary>
        /// Null for an anonymous validator.
        /// </summary>
        public string Name { get; protected set; }

        public string Message { get; protected set; }

        public string Condition { get; protected set; }

        public string RecordType { get; protected set; }

        public Guid? AnonymousId { get; protected set; }

        public StateValidator() { }

        public StateValidator(string name, string message, string condition, string recordType)
        {
            Name = name;
            Message = message;
            Condition = condition;
            RecordType = recordType;
        }

        public StateValidator(string message, string condition, string recordType, Guid anonymousId)
            : this(null, message, condition, recordType)
        {
            AnonymousId = anonymousId;
        }

        /// <summary>
        /// The variables must be stored first: the validator takes the Id of the anonymous
        /// variable that computes its condition in its record scope.
        /// </summary>
        public void RegisterVariableReference(AnonymousVariablesArgs anonymousVariables)
        {
            TaskGuideVariable_Id = anonymousVariables.GetAnonymousVariable(Condition, RecordType).Id;
        }

        public StateValidatorDTO CreateDTO(Func<string, string> localize)
        {
            return new StateValidatorDTO(Id, Condition, localize(Message));
        }
    }
}
