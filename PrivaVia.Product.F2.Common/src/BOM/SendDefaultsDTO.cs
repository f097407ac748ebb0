namespace PrivaVia.Product.F2.Common.BOM;

using System.Collections.Generic;
using PrivaVia.Utility;

/// <summary>
/// The values a send dialog starts from, with the option lists of the Byg og Miljø configuration.
/// HasEndPointError tells that the configuration could not be read.
/// </summary>
public class SendDefaultsDTO : BOMCaseSaveArgs
{
  public List<XmlSerializableKeyValuePair<string, string>>? PhaseTypes { get; set; }

  public List<XmlSerializableKeyValuePair<string, string>>? StatusTypes { get; set; }

  public List<XmlSerializableKeyValuePair<string, string>>? InitiativeTypes { get; set; }

  public DossierBOMStatus DossierStatus { get; set; }

  public bool HasEndPointError { get; set; }
}
