/*
 * Stores, reads and deletes unit-to-approval-template rows through a fast and a rich
 * GenericHandler, with this handler as the NotificationReceiver for both. Rows are created and
 * looked up by unit doc id, and whole listings come from either type. AfterCreate and AfterDelete
 * log an Added or Removed AdministratorControlChangedEventLog entry, keyed by UnitDocId, for each
 * fast unit object they receive.
 */
#region

using System.Collections.Generic;
using PrivaVia.Cabinet.Server.Server.AdministratorControl.EventLog;
using PrivaVia.Cabinet.Server.Server.AdministratorControl.Remover;
using PrivaVia.Database.Generic;

#endregion

namespace PrivaVia.Cabinet.Server.Server.AdministratorControl;

internal sealed class UnitUnderAdministratorControlHandler : NotificationReceiver, IAdministrationControlHandler
{
    private GenericHandler<FastUnitUnderAdministratorControl> FastHandler { get; }

    private GenericHandler<RichUnitUnderAdministratorControl> RichHandler { get; }

    public UnitUnderAdministratorControlHandler()
    {
        FastHandler = new GenericHandler<FastUnitUnderAdministratorControl>(this);
        RichHandler = new GenericHandler<RichUnitUnderAdministratorControl>(this);
    }

    public int Create(int unitDocId, long approvalProcessTemplateId)
    {
        // Returns the new row's Id, cast to int from the value that GenericHandler.Create returns.
        return (int)FastHandler.Create(new FastUnitUnderAdministratorControl(unitDocId, approvalProcessTemplateId));
    }

    public override void AfterCreate(object obj)
    {
        base.AfterCreate(obj);

        // The unit is logged by its UnitDocId, and objects of any other type, such as rich rows,
        // are not logged.
        if (obj is FastUnitUnderAdministratorControl fastUnitUnder)
            new AdministratorControlChangedEventLog(AdministratorControlEventType.Added, fastUnitUnder.UnitDocId,
                AdministratorControlEntityType.Unit, fastUnitUnder.ApprovalProcessTemplateId).CreateInDatabase();
    }


    public FastUnitUnderAdministratorControl ReadSingleNullable(int unitDocId)
    {
        // Filters on the UnitDocId column and binds the id as @param1.
        return FastHandler.ReadSingleNullable("[UnitDocId] = @param1", unitDocId);
    }

    public List<RichUnitUnderAdministratorControl> RichReadAll()
    {
        return RichHandler.ReadAll();
    }

    public List<FastUnitUnderAdministratorControl> FastReadAll()
    {
        return FastHandler.ReadAll();
    }


    public void Delete(int id, bool throwMissingResourceException)
    {
        // Unlike the privilege and role handlers, the flag has no default value here, so every
        // caller must choose how an id with no matching row is treated.
        FastHandler.DeleteById(id, doThrowMissingResource: throwMissingResourceException);
    }

    public void Delete(IEnumerable<int> ids, bool throwMissingResourceException)
    {
        // Deletes the ids one at a time in the order given, with the same flag for each; an
        // exception stops the loop before any later id is deleted.
        foreach (var id in ids) Delete(id, throwMissingResourceException);
    }

    public override void AfterDelete(object obj)
    {
        base.AfterDelete(obj);

        // Mirrors AfterCreate with the Removed event type, using the deleted object's UnitDocId
        // and template id.
        if (obj is FastUnitUnderAdministratorControl fastUnitUnder)
            new AdministratorControlChangedEventLog(AdministratorControlEventType.Removed, fastUnitUnder.UnitDocId,
                AdministratorControlEntityType.Unit, fastUnitUnder.ApprovalProcessTemplateId).CreateInDatabase();
    }
}
