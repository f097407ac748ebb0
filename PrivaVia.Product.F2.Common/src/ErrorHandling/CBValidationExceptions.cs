/*
 * Access-denied exceptions that record which role privileges were missing, one class for a single
 * privilege and one for a list. Each constructor also fills the inherited MissingPrivilegeName
 * with readable text. Code that only sees the AccessDeniedException base therefore still gets the
 * privilege names.
 */
using System.Collections.Generic;
using PrivaVia.ErrorHandling;

namespace PrivaVia.Product.F2.Common.ErrorHandling
{
    public class MissingPrivilegeException : PrivaVia.ErrorHandling.AccessDeniedException
    {
        public RolePrivilege.PrivilegeTypeType MissingPrivilege { get; set; }

        public MissingPrivilegeException(RolePrivilege.PrivilegeTypeType missingPrivilege)
        {
            this.MissingPrivilege = missingPrivilege;
            this.MissingPrivilegeName = missingPrivilege.ToString();
        }

        /// <summary>
        /// Passes false for both localizeMsg and showMessageOnClient, as the four-argument overload
        /// names those parameters.
        /// </summary>
        public MissingPrivilegeException(string message, RolePrivilege.PrivilegeTypeType missingPrivilege)
            : base(message, false, false)
        {
            this.MissingPrivilege = missingPrivilege;
            this.MissingPrivilegeName = missingPrivilege.ToString();
        }

        public MissingPrivilegeException(string message, bool localizeMsg, bool showMessageOnClient, RolePrivilege.PrivilegeTypeType missingPrivilege)
            : base(message, localizeMsg, showMessageOnClient)
        {
            this.MissingPrivilege = missingPrivilege;
            this.MissingPrivilegeName = missingPrivilege.ToString();
        }
    }

    public class MissingPrivilegesException : PrivaVia.ErrorHandling.AccessDeniedException
    {
        public List<RolePrivilege.PrivilegeTypeType> MissingPrivileges { get; set; }

        public MissingPrivilegesException(string message, bool localizeMsg, bool showMessageOnClient, List<RolePrivilege.PrivilegeTypeType> missingPrivileges)
            : base(message, localizeMsg, showMessageOnClient)
        {
            MissingPrivileges = missingPrivileges;
            // Joins the enum names with ", ", so two privileges give their two names separated by
            // a comma and a space; a null list makes string.Join throw.
            this.MissingPrivilegeName = string.Join(", ", missingPrivileges);            
        }
    }
}
