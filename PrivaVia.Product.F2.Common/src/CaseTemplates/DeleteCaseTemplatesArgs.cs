/*
 * Lists the template ids to delete, with the user's confirmation flag from IUserConfirmationArgs.
 */
using System.Collections.Generic;

namespace PrivaVia.Product.F2.Common.CaseTemplates
{
    public class DeleteCaseTemplatesArgs : IUserConfirmationArgs
    {
        public List<int> IdsForDeletion { get; set; }
        public bool Confirmed { get; set; }
    }
}
