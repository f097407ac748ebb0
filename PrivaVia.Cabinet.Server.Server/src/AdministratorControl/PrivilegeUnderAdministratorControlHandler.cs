/*
 * Stores, reads and deletes privilege-to-approval-template rows through two GenericHandler views
 * of one table. The fast type serves writes and lookups, and the rich type serves listings that
 * carry template names. The handler passes itself to both GenericHandlers as the
 * NotificationReceiver. Its AfterCreate and AfterDelete overrides write an Added or Removed
 * AdministratorControlChangedEventLog entry for each fast privilege object they receive.
 */
#region

using System.Collections.Generic;
using PrivaVia.Cabinet.Server.Server.AdministratorControl.EventLog;
using PrivaVia.Cabinet.Server.Server.AdministratorControl.Remover;
using PrivaVia.Database.Generic;
using static PrivaVia.Product.F2.Common.RolePrivilege;

#endregion

namespace PrivaVia.Cabinet.Server.Server.AdministratorControl;

internal sealed class PrivilegeUnderAdministratorControlHandler : NotificationReceiver, IAdministrationControlHandler
{
    private GenericHandler<FastPrivilegeUnderAdministratorControl> FastHandler { get; }

    private GenericHandler<RichPrivilegeUnderAdministratorControl> RichHandler { get; }

    public PrivilegeUnderAdministratorControlHandler()
    {
        FastHandler = new GenericHandler<FastPrivilegeUnderAdministratorControl>(this);
        RichHandler = new GenericHandler<RichPrivilegeUnderAdministratorControl>(this);
    }

    public int Create(PrivilegeTypeType privilege, long approvalProcessTemplateId)
    {
        // Returns the new row's Id, cast to int from the value that GenericHandler.Create returns.
        return (int)FastHandler.Create(new FastPrivilegeUnderAdministratorControl(privilege, approvalProcessTemplateId));
    }

    public override void AfterCreate(object obj)
    {
        base.AfterCreate(obj);

        // The type check skips objects of any other type, so only fast privilege objects are
        // logged; the privilege enum is logged as its integer value.
        if (obj is FastPrivilegeUnderAdministratorControl fastPrivUnder)
            new AdministratorControlChangedEventLog(AdministratorControlEventType.Added, (int)fastPrivUnder.Privilege,
                AdministratorControlEntityType.Privilege, fastPrivUnder.ApprovalProcessTemplateId)
                .CreateInDatabase();
    }


    public FastPrivilegeUnderAdministratorControl ReadSingleNullable(PrivilegeTypeType privilege)
    {
        // Filters on the Privilege column and binds the enum as @param1.
        return FastHandler.ReadSingleNullable("[Privilege] = @param1", privilege);
    }

    public List<RichPrivilegeUnderAdministratorControl> RichReadAll()
    {
        return RichHandler.ReadAll();
    }

    public List<FastPrivilegeUnderAdministratorControl> FastReadAll()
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
        // Deletes the ids one at a time in the order given, with the same flag for each; an
        // exception stops the loop before any later id is deleted.
        foreach (var id in ids) Delete(id, throwMissingResourceException);
    }


    public override void AfterDelete(object obj)
    {
        base.AfterDelete(obj);

        // Mirrors AfterCreate with the Removed event type, using the values held by the deleted
        // object.
        if (obj is FastPrivilegeUnderAdministratorControl fastPrivUnder)
            new AdministratorControlChangedEventLog(AdministratorControlEventType.Removed, (int)fastPrivUnder.Privilege,
                AdministratorControlEntityType.Privilege, fastPrivUnder.ApprovalProcessTemplateId)
                .CreateInDatabase();
    }
}
