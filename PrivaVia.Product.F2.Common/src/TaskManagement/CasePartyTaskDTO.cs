/*
 * Case-party task settings: the party type title, replace support, the case-party relation, the
 * missing-party and details actions, the update-one button texts for its unfired and fired states
 * with their validations, and the assigned party rows.
 */
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.TaskManagement;

public class CasePartyTaskDTO : PartyBaseTaskDTO
{
    public string PartyTypeTitle { get; set; }

    public bool ReplacePartySupported { get; set; }

    public CasePartyRelationEnum CasePartyRelation { get; set; }

    public RegisterPartyMissingActionEnum RegisterPartyMissingAction { get; set; }

    public DetailsActionEnum DetailsAction { get; set; }

    public string UpdateOneButtonUnfiredText { get; set; }

    public string UpdateOneButtonFiredText { get; set; }

    public List<StateValidationDTO> UpdateOneButtonValidations { get; set; }

    public List<CasePartyDynamicListDataDTO> AssignedParties { get; set; }
}
