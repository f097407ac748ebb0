namespace PrivaVia.Cabinet.Server.Server.DelayedTimerActions
{
    /// <summary> DelayedTimerActionType is an enumeration of the different types of delayed timer actions. </summary>
    public enum DelayedTimerActionType : short
    {
        /// <summary> Delays to add our dossier to Approvers Personal inbox. </summary>
        AddToPersonalInbox,
        /// <summary> A delayed insert location for new metadata dossier. </summary>
        InsertDossierLocation,
    }
}
