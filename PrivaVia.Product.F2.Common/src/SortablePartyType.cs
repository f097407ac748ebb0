using System.Collections.Generic;
using System.Diagnostics;

namespace PrivaVia.Product.F2.Common
{
    /// <summary>
    /// Tells what kind of list the Sorter class should transform.
    /// </summary>
    public enum SortablePartyType
    {
        /// <summary>
        /// List of Case workers is present and the user prefers to preselect Case Worker for adding additional parties
        /// </summary>
        CaseWorker,

        /// <summary>
        /// List of Case workers is present and the user prefers to preselect Case (Myself) for adding additional parties
        /// </summary>
        CaseWorkerOrMe,

        /// <summary>
        /// List of responsible organizations is present and the user prefers to preselect Respnsible Organization for adding additional parties
        /// Responsible Organization may be an OU (unit or ministry), group (team or jobfunction) 
        /// </summary>
        ResponsibleUnit,

        /// <summary>
        /// List of responsible organizations is present and the user prefers to preselect Respnsible Organization for adding additional parties
        /// Responsible Organization may be an OU (unit or ministry), group (team or jobfunction) or a user (my jobfunction)
        /// </summary>
        ResponsibleUnitOrMyUnit,

        /// <summary>
        /// Team/OU/User/Activity should be preselected- pick the team first, then the OU/user, then the jobfunction and finally jobfunction for current staff member
        /// Used for selecting:
        /// - receiving staff member
        /// - requisition to staff member or unit
        /// - advance/extend deadline
        /// - change locked case/dossier
        /// </summary>
        PersonOrUnit,

        /// <summary>
        /// Team/OU/unit/User should be preselected- pick the team first, then the OU/user, then the jobfunction and job function of the current user last
        /// Used for selecting: 
        /// - receiving legacy delegation (replaced by admitted case worker), 
        /// - receiving staff member,
        /// - requisition to staff member or unit
        /// - delegate rights
        /// - advance/extend deadline
        /// - change responsible
        /// </summary>
        PersonOrUnitOrMe,

        /// <summary>
        /// Pick order is not specified and this do not matter what order the lists are displayed in
        /// </summary>
        PersonOrUnitOrExternal,

        /// <summary>
        /// Pick order is not specified and this do not matter what order the lists are displayed in
        /// </summary>
        External,

        /// <summary>
        /// All pick lists are needed.
        /// </summary>
        All
    }
}
