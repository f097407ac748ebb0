/*
 * Stores auto complete output records and reads them back by their owning auto complete, passing
 * both calls to one generic data handler created per instance.
 */
using PrivaVia.Database.Generic;
using System.Collections.Generic;
using log4net;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement
{
    /// <summary>
    /// This class handles the auto complete output data (Get, Create, ...)
    /// </summary>
    public class AutoCompleteOutputDataHandler
    {
        static protected readonly ILog logger = LogManager.GetLogger(typeof(AutoCompleteOutputDataHandler));

        protected GenericHandler<AutoCompleteOutputData> Handler { get; set; }

        public AutoCompleteOutputDataHandler()
        {
            Handler = new GenericHandler<AutoCompleteOutputData>();
        }

        public void Create(AutoCompleteOutputData output)
        {
            Handler.Create(output);
        }

        public List<AutoCompleteOutputData> GetOutputsForAutoComplete(long autoCompleteId)
        {
            // The id is bound as a named parameter from the anonymous object, so the value is
            // matched against the AutoComplete_Id column rather than placed in the filter text.
            return Handler.Read("AutoComplete_Id = @autoCompleteId", new { autoCompleteId });
        }
    }
}
