/*
 * Dossier task settings. There are three buttons (assign, remove-assigned and execute-one), each
 * with a text and a validation list, plus the assign role, a header text and the assigned dossier
 * rows. The sending options are a SendVia type with an optional postal type, channel and digital
 * mail settings.
 */
using PrivaVia.Product.F2.Common.OutputManager;
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.TaskManagement;

/// <summary>
/// Base class: TaskManagement.TaskDTO
/// </summary>
public class DossierTaskBaseDTO : TaskDTO
{
    public string AssignButtonText { get; set; }

    public AssignAsEnum? AssignButtonAssignAs { get; set; }

    public List<StateValidationDTO> AssignButtonValidations { get; set; }

    public string AssignedDossiersHeaderText { get; set; }

    public string RemoveAssignedButtonText { get; set; }

    public List<StateValidationDTO> RemoveAssignedButtonValidations { get; set; }

    public List<AssignedDossierDTO> AssignedDossiers { get; set; }

    public string ExecuteOneButtonText { get; set; }

    public List<StateValidationDTO> ExecuteOneButtonValidations { get; set; }

    public SendViaType SendVia { get; set; }
    
    public PostalType? PostalType { get; set; }
    public ChannelSelectionType? Channel { get; set; }
    /// <summary>
    /// The mail type can be given as a constant enum value or as the string in
    /// DigitalMailV3MailTypeExpr; the replyable and mandatory settings are also strings.
    /// </summary>
    public DigitalMailV3MailTypeEnum? DigitalMailV3MailTypeConst { get; set; }
    public string DigitalMailV3MailTypeExpr { get; set; }
    public string DigitalMailV3IsReplyable { get; set; }
    public string DigitalMailV3SendAsMandatory { get; set; }
}
