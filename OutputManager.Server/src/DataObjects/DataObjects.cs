/*
 * Enum sets for dispatching output: the channel choice, the postal class, the operation a
 * requester asks for, and numbered error and event codes for print and delivery. The error and
 * event members carry System.ComponentModel.Description attributes, so an English label can be
 * read back from a member's field by reflection while the member keeps its Danish name.
 */
namespace OutputManager.Server.DataObjects;

/// <summary>
/// No explicit values, so DigitalMail is 0 and is also what default(ChannelSelectionType) or an
/// unset field yields; reordering the members changes any stored or serialized numbers.
/// </summary>
public enum ChannelSelectionType
{
    DigitalMail,
    PostalMail,
    Automatic
}

public enum PostalType
{
    /// <summary>
    /// Values are fixed explicitly, so a cast from a stored number maps by value: (PostalType)4 is
    /// Registered, and 3 has no named member.
    /// </summary>
    Prioritaire = 1,
    Economique = 2,
    Registered = 4
}

public enum RequesterOperationType
{
    /// <summary>
    /// GetChannelChoice is 0, so an uninitialized RequesterOperationType reads as GetChannelChoice.
    /// </summary>
    GetChannelChoice = 0x00,
    GetDispatchLog = 0x01
}

public enum StralforsErrorCode
{
    [System.ComponentModel.Description("")]
    SkemafejlIAfsendtBesked = 1013,
}

public enum StralforsEventCode
{
    /// <summary>
    /// Codes are explicit and skip numbers such as 3, 6 and 12 to 19, so each new member needs its
    /// own value, and casting a skipped number gives a value with no named member.
    /// </summary>
    [System.ComponentModel.Description("Price calculated")]
    PrisBeregnet = 1,

    [System.ComponentModel.Description("Delivered for print and enveloping")]
    AfleveretTilPrintOgKuvertering = 2,

    [System.ComponentModel.Description("Received Post Danmark")]
    ModtagetPostDanmark = 4,

    [System.ComponentModel.Description("Received information about change of address from Post Danmark")]
    InformationOmAdresseaendringModtaget = 5,

    [System.ComponentModel.Description("Received track and trace number")]
    TTNummerModtaget = 7,

    [System.ComponentModel.Description("Receipt received from Post Danmark")]
    ModtagerbevisModtaget = 8,

    [System.ComponentModel.Description("Successfully recalled from print and enveloping")]
    TilbagekaldIProduktionMedSucces = 9,

    [System.ComponentModel.Description("Successfully recalled from postal delivery")]
    TilbagekaldIPostalbefordringMedSucces = 10,

    [System.ComponentModel.Description("Returned from postal delivery")]
    Returpost = 11,

    [System.ComponentModel.Description("Sent by F2")]
    AfsendtFraAfsendersystem = 20,

    [System.ComponentModel.Description("Received Stralfors Connect")]
    ModtagetIStralforsConnect = 21,

    [System.ComponentModel.Description("Failed")]
    Fejlet = 22,

    [System.ComponentModel.Description("Received e-Boks")]
    ModtagetDigitalPost = 23,

    [System.ComponentModel.Description("Price not calculated")]
    PrisIkkeBeregnet = 24,

    [System.ComponentModel.Description("Succesfully recalled from Stralfors Connect")]
    TilbagekaldtIModtagelsesfaseMedSucces = 31,

    [System.ComponentModel.Description("Failed recall from Stralfors Connect")]
    TilbagekaldtIModtagelsesfaseUdenSucces = 32,

    [System.ComponentModel.Description("Failed recall from print and enveloping")]
    TilbagekaldtIProduktionUdenSucces = 33,

    [System.ComponentModel.Description("Failed recall from postal delivery")]
    TilbagekaldtIPostalbefordringUdenSucces = 34,

    [System.ComponentModel.Description("Recall commenced")]
    TilbagekaldIgangsat = 35,

    [System.ComponentModel.Description("Recall not posible")]
    TilbagekaldIkkeMuligt = 36,

    [System.ComponentModel.Description("Successfully recalled from e-Boks")]
    TilbagekaldtFraDigitalPostMedSucess = 37,

    [System.ComponentModel.Description("Failed recall from e-Boks")]
    TilbagekaldtFraDigitalPostUdenSucces = 38,

    [System.ComponentModel.Description("Recall failed")]
    TilbagekaldFejlet = 39,

    [System.ComponentModel.Description("Failed recall from postal delivery (expense charged)")]
    TilbagekaldIPostalbefordringUdenSuccesMedBeregning = 40,

    [System.ComponentModel.Description("Price approximated")]
    PrisOverslag = 41,

    [System.ComponentModel.Description("Message format could not be identified")]
    MeddelelsesformatKanIkkeIdentificeres = 42,

    [System.ComponentModel.Description("Could not create valid message format")]
    ValidMeddelelsesformatKunneIkkeDannes = 43
}
