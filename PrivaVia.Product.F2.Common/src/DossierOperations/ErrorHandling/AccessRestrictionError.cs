/*
 * Describes an access-restriction problem for one party and builds a localized role label,
 * wrapping the role's enum description in an on-behalf-of phrase when OnBehalfOf is true.
 */
using PrivaVia.Utility;
using System;

namespace PrivaVia.Product.F2.Common.DossierOperations.ErrorHandling
{
  [Serializable]
  public class AccessRestrictionError
  {
    protected static LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;
    public PartyType Role { get; set; }
    public bool OnBehalfOf { get; set; }
    public string Message { get; set; }
    public string PartyDisplayTitle { get; set; }

    /// <summary>
    /// With OnBehalfOf true, the enum description is inserted into the localized format; otherwise
    /// the description is returned unchanged.
    /// </summary>
    public string RoleDisplayString { get { return OnBehalfOf ? _("On behalf of {0}", EnumLocalizer.GetEnumDescription(typeof(PartyType), this.Role)) : EnumLocalizer.GetEnumDescription(typeof(PartyType), this.Role); } }
  }

}
