/*
 * Holds the case-help settings for one event: archive, access control, case control, responsible,
 * status, the help type and the event type. Combine merges a second event into this one by keeping
 * the higher of each ordered setting and OR-ing the boolean flags. Where only the other event has
 * a sub-object, Combine takes it over. The static IsSendEvent and IsNotSendEvent sort event types
 * into dossier sends and everything else. CaseHelpType and HelpType read and write the same field.
 */
namespace PrivaVia.Product.F2.Common
{
  using System;

  [Serializable]
  public class ClientCaseHelpEvent : ClientCaseHelpObject
  {
    private ClientCaseHelpArchive _arcive = null;
    private ClientCaseHelpAccessControl _accessControl = null;
    private ClientCaseHelpCaseControl _caseControl = null;
    private ClientCaseHelpResponsible _responsible = null;
    private ClientCaseHelpStatus _status = null;

    /// <summary>
    /// Starts at None. Both CaseHelpType and HelpType use this field.
    /// </summary>
    private CaseHelpTypes _caseHelpType = CaseHelpTypes.None;
    
    /// <summary>
    /// The numbers are ordered on purpose, because Combine compares them with "&lt;" and keeps the
    /// higher one. For example, Automatic (4) wins over Ask (3), and any value wins over None (1).
    /// </summary>
    public enum CaseHelpTypes
    {
      None = 1,
      AskAlways = 2,
      Ask = 3,
      Automatic = 4,
      Journalize = 5,
      EditNode = 6,
      NewNodeProposedByUser = 7,
      EditNodeProposedByUser = 8
    }

    /// <summary>
    /// Starts at None (9), not Default (0), so IsDefaultEvent is false on a new instance until Type
    /// is set to Default.
    /// </summary>
    private EventType _type = EventType.None;

    public enum EventType
    {
      Default = 0,
      SaveExternalMail = 1,
      DossierSave = 2,
      DossierSendMyUnit = 3,
      DossierSendExternalUnit = 4,
      DossierSendExternal = 5,
      CaseCreate = 6,
      CaseEdit = 7,
      DossierEdit = 8,
      None = 9,
      CreateNode = 10
    }

    /// <summary>
    /// Only the three dossier-send values count as send events. Default, None, CaseCreate and every
    /// other value return false.
    /// </summary>
    public static bool IsSendEvent(EventType eventType)
    {
      switch (eventType)
      {
        case EventType.DossierSendExternal:
        case EventType.DossierSendExternalUnit:
        case EventType.DossierSendMyUnit:
          return true;
        default:
          return false;
      }
    }

    public static bool IsNotSendEvent(EventType eventType)
    {
      return !ClientCaseHelpEvent.IsSendEvent(eventType);
    }

    public bool IsDefaultEvent { get { return Type == EventType.Default; } }

    public ClientCaseHelpArchive Archive
    {
      get { return _arcive; }
      set { _arcive = value; }
    }

    public ClientCaseHelpAccessControl AccessControl
    {
      get { return _accessControl; }
      set { _accessControl = value; }
    }

    public ClientCaseHelpCaseControl CaseControl
    {
      get { return _caseControl; }
      set { _caseControl = value; }
    }

    public ClientCaseHelpResponsible Responsible
    {
      get { return _responsible; }
      set { _responsible = value; }
    }

    public ClientCaseHelpStatus Status
    {
      get { return _status; }
      set { _status = value; }
    }

    public CaseHelpTypes CaseHelpType
    {
      get { return _caseHelpType; }
      set { _caseHelpType = value; }
    }

    /// <summary>
    /// True for AskAlways (2), Ask (3) and Automatic (4). False for None and for every value from
    /// Journalize (5) upward.
    /// </summary>
    public bool IsCaseHelpTypeAsk { get { return CaseHelpType == CaseHelpTypes.Ask || CaseHelpType == CaseHelpTypes.Automatic || CaseHelpType == CaseHelpTypes.AskAlways; } }

    public bool IsCaseHelpTypeAskAlways { get { return CaseHelpType == CaseHelpTypes.AskAlways; } }


    public EventType Type
    {
      get { return _type; }
      set { _type = value; }
    }

    /// <summary>
    /// A second name for CaseHelpType. Setting either property changes the value the other one
    /// returns.
    /// </summary>
    public CaseHelpTypes HelpType
    {
      get { return _caseHelpType; }
      set { _caseHelpType = value; }
    }

    /// <summary>
    /// Hjelpe metode for å kombinere events som spesifiserer FODyn. Den høyeste verdien blir brukt. 
    /// </summary>
    /// <param name="tempCaseEvent">Den andre verdien å kombinere med.</param>
    /// <returns>Kombinert verdi.</returns>
    public ClientCaseHelpEvent Combine(ClientCaseHelpEvent tempCaseEvent)
    {
      // A null argument leaves this event unchanged, and the method still returns this.
      if (tempCaseEvent != null)
      {
        // Keeps the numerically higher help type. For example, this is Ask (3) and the other is
        // EditNode (6), so the result is EditNode.
        if (CaseHelpType < tempCaseEvent.CaseHelpType) CaseHelpType = tempCaseEvent.CaseHelpType;

        // If both events have access control, it is merged in place by taking the higher value of
        // each field. If only this one is null, it takes the other's object. If only the other is
        // null, this one's object is kept as it is.
        if (AccessControl != null && tempCaseEvent.AccessControl != null)
        {
          if (AccessControl.DefaultValue < tempCaseEvent.AccessControl.DefaultValue) AccessControl.DefaultValue = tempCaseEvent.AccessControl.DefaultValue;
          if (AccessControl.Action < tempCaseEvent.AccessControl.Action) AccessControl.Action = tempCaseEvent.AccessControl.Action;
        }
        else if (AccessControl == null)
          AccessControl = tempCaseEvent.AccessControl;

        if (tempCaseEvent.Archive != null && Archive != null)
        {
          // The archive flag is OR-ed: if either side is true, the result is true. Neither side
          // can switch it back to false.
          if (Archive.Archive || tempCaseEvent.Archive.Archive) Archive.Archive = true;
          if (Archive.Action < tempCaseEvent.Archive.Action) Archive.Action = tempCaseEvent.Archive.Action;

          // LetterDate follows the same pattern one level down. Action takes the maximum,
          // SetLetterDateToday is OR-ed, and a null LetterDate here is filled from the other
          // event.
          if (Archive.LetterDate != null && tempCaseEvent.Archive.LetterDate != null)
          {
            if (Archive.LetterDate.Action < tempCaseEvent.Archive.LetterDate.Action) Archive.LetterDate.Action = tempCaseEvent.Archive.LetterDate.Action;
            if (Archive.LetterDate.SetLetterDateToday || tempCaseEvent.Archive.LetterDate.SetLetterDateToday) Archive.LetterDate.SetLetterDateToday = true;
          }
          else if (Archive.LetterDate == null)
            Archive.LetterDate = tempCaseEvent.Archive.LetterDate;
        }
        else if (Archive == null)
          this.Archive = tempCaseEvent.Archive;

      }
      // The current instance is changed in place and returned, so calls can be chained. No new
      // object is created.
      return (this);
    }
  }
}
