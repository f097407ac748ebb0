/*
 * Extends a task with the labels and validation lists that a self-service task presents. Execute
 * and delete controls each come in a whole-task form and a per-record "One" form, and each form
 * has its own text and StateValidationDTO list. Execute controls have separate fired and unfired
 * texts. Actor fields, task documents and dynamic list data are carried alongside.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace PrivaVia.Product.F2.Common.TaskManagement
{
    public class SelfServiceTaskDTO : TaskDTO
    {
        public string ActorDisplayHint { get; set; }
        public string ActorHeaderText { get; set; }
        public string ExecuteButtonUnfiredText { get; set; }
        public string ExecuteButtonFiredText { get; set; }
        public List<StateValidationDTO> ExecuteButtonValidations { get; set; }
        public string DeleteButtonText { get; set; }
        public List<StateValidationDTO> DeleteButtonValidations { get; set; }
        public string ExecuteOneButtonUnfiredText { get; set; }
        public string ExecuteOneButtonFiredText { get; set; }
        public List<StateValidationDTO> ExecuteOneButtonValidations { get; set; }
        public string DeleteOneButtonText { get; set; }
        public List<StateValidationDTO> DeleteOneButtonValidations { get; set; }
        public string RecordTitleFieldRef { get; set; }
        public List<ActorField> ActorFields { get; set; }

        public TaskDocumentsDTO TaskDocuments { get; set; }

        public List<SelfServiceDynamicListDataDTO> DynamicData { get; set; }
    }

    public class ActorField
    {
        public string Value { get; set; }
        public MatchPartyByEnum MatchPartyBy { get; set; }
        public string IdentityKey { get; set; }

        public ActorField() { }

        /// <summary>
        /// Sets all three values at once; the parameterless constructor leaves them at their
        /// defaults so properties can be assigned later.
        /// </summary>
        public ActorField(string value, MatchPartyByEnum matchPartyBy, string identityKey)
        {
            Value = value;
            MatchPartyBy = matchPartyBy;
            IdentityKey = identityKey;
        }
    }
}
