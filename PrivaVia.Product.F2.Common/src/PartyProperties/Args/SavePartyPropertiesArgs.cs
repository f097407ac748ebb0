using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.PartyProperties.Args
{
    /// <summary>
    /// The values to write onto the party with PartyDocId. DuplicateCPRConfirmed is set when the
    /// user has confirmed saving a cpr number that another party already holds.
    /// </summary>
    public class SavePartyPropertiesArgs
    {
        public int? PartyDocId { get; set; }
        public List<PartyPropertyArgBase> Args { get; set; }
        public List<PartyPropertyCustomFieldArg> CustomArgs { get; set; }
        public bool DuplicateCPRConfirmed { get; set; }
    }

    public class SaveRegistryPartyPropertiesArgs : SavePartyPropertiesArgs
    { }

    public class SaveUserPropertiesArgs : SavePartyPropertiesArgs
    { }
}
