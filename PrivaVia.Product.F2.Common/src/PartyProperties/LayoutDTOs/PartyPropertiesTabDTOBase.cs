/*
 * Base for tabs that the XML serializer can write as either listed subtype; each tab renders
 * through a builder and may load party values.
 */
using PrivaVia.Product.F2.Common.PartyProperties.Interfaces;
using PrivaVia.Utility;
using System.Xml.Serialization;

namespace PrivaVia.Product.F2.Common.PartyProperties.LayoutDTOs;

[XmlInclude(typeof(PartyPropertiesTabDTO))]
[XmlInclude(typeof(PartyPropertiesCprTabDTO))]
public abstract class PartyPropertiesTabDTOBase
{
    /// <summary>
    ///     Optional header above the tabs contents
    /// </summary>
    public string Header { get; set; }

    public abstract bool? IsPartyPictureEditable { get; }
    
    /// <summary>
    /// Empty by default, so tabs without party fields, such as the CPR tab, need no override.
    /// </summary>
    public virtual void LoadValues(EsdhParty party)
    {
    }

    public abstract void ToViewModel(IPartyPropertiesTabVMBuilder builder);
}
