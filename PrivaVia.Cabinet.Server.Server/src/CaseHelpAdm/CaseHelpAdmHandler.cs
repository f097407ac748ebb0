using PrivaVia.Database.Generic;

namespace PrivaVia.Cabinet.Server.Server.CaseHelpAdm
{
    /// <summary>
    /// Handles the CaseHelpAdm
    /// </summary>
    public class CaseHelpAdmHandler
    {
        /// <summary>
        /// Case helps handler
        /// </summary>
        private readonly GenericHandler<Server.CaseHelpAdm.CaseHelpAdm> Handler = new GenericHandler<Server.CaseHelpAdm.CaseHelpAdm>();


        /// <summary>
        /// Creates the case help
        /// </summary>
        /// <param name="caseHelpAdm">Case help adm</param>
        public long Create(Server.CaseHelpAdm.CaseHelpAdm caseHelpAdm)
        {
            // The generic handler returns the new id as an untyped object, and the cast assumes it
            // is a long.
            return (long) Handler.Create(caseHelpAdm);
        }


        /// <summary>
        /// Gets the case help
        /// </summary>
        /// <param name="id">Id</param>
        /// <returns>The <see cref="Server.CaseHelpAdm.CaseHelpAdm" /></returns>
        public Server.CaseHelpAdm.CaseHelpAdm Get(long id)
        {
            // The second argument to the generic Get is passed as false.
            return Handler.Get(id, false);
        }


        /// <summary>
        /// Deletes the case help
        /// </summary>
        /// <param name="id">Id</param>
        public void Delete(long id)
        {
            Handler.DeleteById(id);
        }

        /// <summary>
        /// Updates the case help
        /// </summary>
        /// <param name="caseHelpAdm">Case help adm</param>
        public void Update(Server.CaseHelpAdm.CaseHelpAdm caseHelpAdm)
        {
            Handler.Update(caseHelpAdm);
        }
    }
}
