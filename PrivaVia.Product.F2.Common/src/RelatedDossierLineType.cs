/*
 * Two enums: the kind of a related dossier line, and a serializable relation between dossiers such
 * as reply parent, reply child or attachment direction.
 */
using System;

namespace PrivaVia.Product.F2.Common
{
    public enum RelatedDossierLineType
    {
        ReceiverRegistration,
        Dossier,
        PersonalControl,
        UnitsPersonalControl,
    }

    [Serializable]
    public enum RelatedDossierType
    {
        GivenDossier,
        ReplyParent,
        ReplyChild,
        AttachedDossier,
        DossierAttached
    }
}
