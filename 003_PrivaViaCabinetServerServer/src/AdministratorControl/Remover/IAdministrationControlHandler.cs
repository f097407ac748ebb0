using System.Collections.Generic;
using PrivaVia.Communication.Common.MetaData;
using PrivaVia.F2;
using PrivaVia.Product.F2.Common.ApprovalProcess.Doc;
using PrivaVia.Product.F2.Common.ApprovalProcess.Doc.Global;
using PrivaVia.Product.F2.Common.ApprovalProcess.OnBehalfOfApprovalControl;
using PrivaVia;
using PrivaVia.LDAP.Common;
using PrivaVia.Product.F2.Common.Exceptions;
using PrivaVia.Product.F2.Common.ExceptionHandling;

namespace PrivaVia.Cabinet.Server.Server.AdministratorControl.Remover
{
    /// <summary>
    /// When throwMissingResourceException is false, missing ids are expected not to fail the
    /// delete.
    /// </summary>
    internal interface IAdministrationControlHandler
    {
        void Delete(IEnumerable<int> Ids, bool throwMissingResourceException);
    }
}
