/*
 * Links a state validator to either a task or a base action, in a given context, and maps the link
 * to the TaskGuideStateValidation table. A new link names its validator by name or by anonymous
 * Guid. RegisterValidatorReference resolves that name or Guid to a StateValidator,
 * RegisterExternals attaches the parent, and RegisterForeignKeys then copies their Ids into the
 * stored columns. CreateDTO reads only those stored columns.
 */
using System;
using PrivaVia.Database;
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common.TaskManagement;
using log4net;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement
{
    [Relation("TaskGuideStateValidation")]
    public class StateValidation
	{
		[Mapping(Field.PrimaryKey, PrimaryKeyAutoIncrement = true)]
        public long Id { get; protected set; }

        public long TaskGuideStateValidator_Id { get; protected set; }

        public StateValidationContextEnum Context { get; protected set; }

        public long? TaskGuideTaskItem_Id { get; protected set; }

        public long? TaskGuideBaseAction_Id { get; protected set; }

        [Mapping(Field.ObjectRelation)]
        private string Name { get; set; }

        [Mapping(Field.ObjectRelation)]
        private Guid AnonymousValidatorId { get; set; }

        [Mapping(Field.ObjectRelation)]
        private bool IsNamedValidator { get; set; }

        [Mapping(Field.ObjectRelation)]
        public StateValidator Validator_Reference { get; protected set; }

        [Mapping(Field.ObjectRelation)]
        public Task Task_Parent { get; protected set; }

        [Mapping(Field.ObjectRelation)]
        public BaseAction BaseAction_Parent { get; protected set; }

        public StateValidation() { }

        /// <summary>
        /// A named link is resolved later by name plus record scope.
        /// </summary>
        public StateValidation(StateValidationContextEnum context, string name)
        {
            this.Context = context;
            this.Name = name;
            this.IsNamedValidator = true;
        }

        /// <summary>
        /// An anonymous link is resolved later by Guid alone.
        /// </summary>
        public StateValidation(StateValidationContextEnum context, Guid anonymousValidatorId)
        {
            this.Context = context;
            this.AnonymousValidatorId = anonymousValidatorId;
            this.IsNamedValidator = false;
        }

        /// <summary>
        /// Rebuilds a link from stored column values; it sets no name, Guid or object references,
        /// so RegisterValidatorReference is not meaningful on such an instance.
        /// </summary>
        public StateValidation(long id, long taskGuideStateValidator_Id, StateValidationContextEnum context, long? taskGuideTaskItem_Id, long? taskGuideBaseAction_Id)
        {
            this.Id = id;

            this.TaskGuideStateValidator_Id = taskGuideStateValidator_Id;
            this.Context = context;
            this.TaskGuideTaskItem_Id = taskGuideTaskItem_Id;
            this.TaskGuideBaseAction_Id = taskGuideBaseAction_Id;
        }

        /// <summary>
        /// Only named lookups use recordScope; anonymous ones ignore it.
        /// </summary>
        public void RegisterValidatorReference(StateValidatorsArgs stateValidators, string recordScope)
        {
            if (this.IsNamedValidator)
                this.Validator_Reference = stateValidators.GetNamedStateValidator(this.Name, recordScope);
            else 
                this.Validator_Reference = stateValidators.GetAnonymousStateValidator(this.AnonymousValidatorId);
        }

        public void RegisterExternals(Task parent)
        {
            Task_Parent = parent;
        }

        public void RegisterExternals(BaseAction parent)
        {
            BaseAction_Parent = parent;
        }

        /// <summary>
        /// Validator_Reference must already be set, or this throws. A missing parent leaves its
        /// column null, so a link attached to a task gets a null TaskGuideBaseAction_Id, and the
        /// reverse.
        /// </summary>
        public void RegisterForeignKeys()
        {
            TaskGuideStateValidator_Id = Validator_Reference.Id;
            TaskGuideTaskItem_Id = Task_Parent?.Id;
            TaskGuideBaseAction_Id = BaseAction_Parent?.Id;
        }

        /// <summary>
        /// Built from the stored key, so it reflects the validator only after RegisterForeignKeys
        /// or the column constructor has set TaskGuideStateValidator_Id.
        /// </summary>
        public StateValidationDTO CreateDTO()
        {
            return new StateValidationDTO(TaskGuideStateValidator_Id, Context);
        }
    }
}
