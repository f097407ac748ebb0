using System;
using System.Collections.Generic;
using System.Linq;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement
{
    /// <summary>
    /// The stored validators of a guide, by which the state validations of tasks and actions find
    /// the validator they refer to.
    /// </summary>
    public class StateValidatorsArgs
    {
        private List<StateValidator> StateValidators { get; set; }

        public StateValidatorsArgs(IEnumerable<StateValidator> stateValidators)
        {
            StateValidators = stateValidators.ToList();
        }

        /// <summary>
        /// A validator of the record scope comes before a global one of the same name.
        /// </summary>
        public StateValidator GetNamedStateValidator(string name, string recordScope)
        {
            var validator = StateValidators.FirstOrDefault(v => v.Name == name && v.RecordType == recordScope)
                            ?? StateValidators.FirstOrDefault(v => v.Name == name && v.RecordType == null);
            if (validator == null)
                throw new InvalidOperationException($"No validator named '{name}' in {(recordScope == null ? "global scope" : $"record scope '{recordScope}'")}");
            return validator;
        }

        public StateValidator GetAnonymousStateValidator(Guid anonymousValidatorId)
        {
            var validator = StateValidators.FirstOrDefault(v => v.AnonymousId == anonymousValidatorId);
            if (validator == null)
                throw new InvalidOperationException($"No anonymous validator with id '{anonymousValidatorId}'");
            return validator;
        }
    }
}
