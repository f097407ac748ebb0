/*
 * Stores, reads and deletes role-to-approval-template rows through a fast and a rich
 * GenericHandler over the same table, with this handler as the NotificationReceiver for both. The
 * fast type is used for creating, looking up by trust code id and deleting. The rich type supplies
 * listings with trust, template and privilege names. AfterCreate and AfterDelete log an Added or
 * Removed AdministratorControlChangedEventLog entry for each fast role object they receive.
 */
#region

using System.Collections.Generic;
using PrivaVia.Cabinet.Server.Server.AdministratorControl.EventLog;
using PrivaVia.Cabinet.Server.Server.AdministratorControl.Remover;
using PrivaVia.Database.Generic;

#endregion

namespace PrivaVia.Cabinet.Server.Server.AdministratorControl;

internal sealed class RoleUnderAdministratorControlHandler : NotificationReceiver, IAdministrationControlHandler
{
    private GenericHandler<FastRoleUnderAdministratorControl> FastHandler { get; }

    private GenericHandler<RichRoleUnderAdministratorControl> RichHandler { get; }

    public RoleUnderAdministratorControlHandler()
    {
        FastHandler = new GenericHandler<FastRoleUnderAdministratorControl>(this);
        RichHandler = new GenericHandler<RichRoleUnderAdministratorControl>(this);
    }

    public int Create(int trustCodeId, long approvalProcessTemplateId)
    {
        // Returns the new row's Id as an int; the derived fields of the object passed in are not
        // filled by this call.
        return (int)FastHandler.Create(new FastRoleUnderAdministratorControl(trustCodeId, approvalProcessTemplateId));
    }

    public override void AfterCreate(object obj)
    {
        base.AfterCreate(obj);

        // The role is logged by its TrustCodeId, the same value that the rich type returns from
        // GetItemId, and objects of any other type are not logged.
        if (obj is FastRoleUnderAdministratorControl fastRoleUnder)
            new AdministratorControlChangedEventLog(AdministratorControlEventType.Added, fastRoleUnder.TrustCodeId,
                AdministratorControlEntityType.Role, fastRoleUnder.ApprovalProcessTemplateId).CreateInDatabase();
    }


    public FastRoleUnderAdministratorControl ReadSingleNullable(int trustCodeId)
    {
        // Filters on the TrustCodeId column and binds the id as @param1.
        return FastHandler.ReadSingleNullable("[TrustCodeId] = @param1", trustCodeId);
    }

    public List<RichRoleUnderAdministratorControl> RichReadAll()
    {
        return RichHandler.ReadAll();
    }

    public List<FastRoleUnderAdministratorControl> FastReadAll()
    {
        return FastHandler.ReadAll();
    }

    public void Delete(int id, bool throwMissingResourceException = true)
    {
        // The flag is passed on as DeleteById's doThrowMissingResource, which decides how an id
        // with no matching row is treated.
        FastHandler.DeleteById(id, doThrowMissingResource: throwMissingResourceException);
    }

    public void Delete(IEnumerable<int> ids, bool throwMissingResourceException = true)
    {
        // Deletes the ids one at a time in the order given; an exception stops the loop before any
        // later id is deleted.
        foreach (var id in ids) Delete(id, throwMissingResourceException);
    }

    public override void AfterDelete(object obj)
    {
        base.AfterDelete(obj);

        // Mirrors AfterCreate with the Removed event type, using the deleted object's TrustCodeId
        // and template id.
        if (obj is FastRoleUnderAdministratorControl fastRoleUnder)
            new AdministratorControlChangedEventLog(AdministratorControlEventType.Removed, fastRoleUnder.TrustCodeId,
                AdministratorControlEntityType.Role, fastRoleUnder.ApprovalProcessTemplateId).CreateInDatabase();
    }
}
