/*
 * Matter task settings beyond the dossier task base: execute button texts, validations and hiding,
 * activation, the record title field, dossier assignment, and dynamic list data.
 */
using System.Collections.Generic;
using PrivaVia.Functional;

namespace PrivaVia.Product.F2.Common.TaskManagement
{
    public class MatterTaskDTO : DossierTaskBaseDTO
    {
        public string ExecuteButtonUnfiredText { get; set; }

        public string ExecuteButtonFiredText { get; set; }

        public List<StateValidationDTO> ExecuteButtonValidations { get; set; }

        public ItemActivationType Activation { get; set; }

        public string RecordTitleFieldRef { get; set; }

        public bool EnableAssignDossier { get; set; }

        public bool HideExecuteButton { get; set; }

        public List<MatterDynamicListDataDTO> DynamicData { get; set; }
    }
}
