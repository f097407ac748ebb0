/*
 * Stores and reads password-protected notes keyed by id. The handler is built with a logging
 * provider for the current user, so a user context must exist when the service is constructed.
 * Saving goes through Upsert, which runs either a create callback or an update callback. Both
 * callbacks raise a domain event before the note changes. Reading checks the pass key before any
 * text is returned.
 */
using PrivaVia.Cabinet.Server.LoggingProvider;
using PrivaVia.Castle;
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Product.F2.Common.SimpleNotes;
using PrivaVia.Utility;

namespace PrivaVia.Cabinet.Server.Server.SimpleNotes;

public class SimpleNotesService
{
    /// <summary>
    /// Resolved from the container on every access, not cached.
    /// </summary>
    public ICurrentUserService CurrentUserService =>
        ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>();

    private ICurrentUserInformation CurrentUserInformation => CurrentUserService.Context;

    private EsdhUserInfo CurrentUserInfo => CurrentUserInformation.CurrentUserInfo;

    public GenericHandler<SimpleNote> Handler { get; set; }

    public SimpleNotesService()
    {
        // CurrentUserInfo is read here, once, and then stays bound to this handler's logger.
        Handler = new(null,
            LoggingProviderFactory.Construct(GenericHandler<SimpleNote>.GetRelationName(), CurrentUserInfo));
    }

    public SaveNoteResult SaveNote(SaveNoteArgs arg)
    {
        // The id string is the key. The first lambda builds a new note and the second changes an
        // existing one, and arg.Version goes to Upsert with them.
        var newNote = Handler.Upsert(arg.Id.ToString(), () => CreateSimpleNote(arg.Id, arg.PassKey, arg.Text, arg.CustomParameters), n => UpdateSimpleNote(n, arg.PassKey, arg.Text, arg.CustomParameters),
            arg.Version);

        return new SaveNoteResult
        {
            Version = newNote.Version,
        };
    }

    public GetNoteDTO GetNote(GetNoteArgs arg, bool useLock)
    {
        var note = Handler.GetNullable(arg.Id.ToString(), useLock, arg.Version);
        if (note != null)
        {
            // Runs before the DTO is built, so the note's text is returned only after the pass key
            // has been checked.
            note.VerifyPassKey(arg.PassKey);

            return new GetNoteDTO
            {
                Text = note.Text,
                Version = note.Version
            };
        }

        // A missing note is not an error. The caller gets empty text and a null version.
        return new GetNoteDTO
        {
            Text = "",
            Version =  null
        };
    }

    private SimpleNote CreateSimpleNote(string id, string passKey, string text, List<string> customParameters)
    {
        // The event is raised before the note is built, so handlers run before anything is saved.
        PrivaVia.Utility.DomainEvents.Raise(new BeforeSimpleNoteSavedDomainEvent(id, customParameters));
        return new SimpleNote(id, passKey, text);
    }

    private void UpdateSimpleNote(SimpleNote note, string passKey, string text, List<string> customParameters)
    {
        // The event is raised before the text changes, as on the create path.
        PrivaVia.Utility.DomainEvents.Raise(new BeforeSimpleNoteSavedDomainEvent(note.Id, customParameters));
        note.UpdateText(text, passKey);
    }
}
