namespace PrivaVia.Product.F2.Common
{
  using System;

  /// <summary>
  /// Holder parameterne til å lage et nytt dossier.
  /// </summary>
  public abstract class CreateNewDossierArgs
  {
    /// <summary>
    /// Angir node id til saken dossieret skal leggles til i. Merk! Du må ha tilgang til saken.
    /// </summary>
    public long? CaseNodeId { get; set; }

    /// <summary>
    /// Beskrivelse(tittel) til dossieret som vil bli opprettet.
    /// </summary>
    public string Title { get; set; } = string.Empty;

    /// <summary>
    /// Sett til true hvis det skal opprettes et innboks dossier med en tom utkast godkjenning hvis godkjenningsprosessen approvalProcessTemplateId er satt.
    /// </summary>
    public bool NewEmptyApproval { get; set; } = false;

    /// <summary>
    /// Hvis angitt så vil denne godkjenningsprosessen mal benyttes.
    /// </summary>
    public long? ApprovalProcessTemplateId { get; set; }

    /// <summary>
    /// Resititonsfristen for godkjenningsprosessasjonen, 1 hverdag før blir registrert som forfall.
    /// </summary>
    public DateTime? ApprovalProcessDeadline { get; set; }

    /// <summary>
    /// Angir om fristen til godkjenningsprosessen i malen skal bli endret. Denne parameteren er ikke relevant hvis <see cref="ApprovalProcessDeadline"/> ikke er angitt.
    /// </summary>
    public bool RespectApprovalDeadline { get; set; } = false;
  }
}
