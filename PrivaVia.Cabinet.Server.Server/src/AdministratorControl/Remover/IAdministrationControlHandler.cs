/*
 * Declares deleting items by id, with an optional throwMissingResourceException flag that defaults
 * to true.
 */
using System.Collections.Generic;
using PrivaVia.F2;
using PrivaVia;

namespace PrivaVia.Cabinet.Server.Server.AdministratorControl.Remover
{
    internal interface IAdministrationControlHandler
    {
        void Delete(IEnumerable<int> Ids, bool throwMissingResourceException = true);
    }
}
