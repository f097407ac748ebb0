/*
 * Returns search templates as a DTO by reading the current items of a templates parser and placing
 * them in a fresh definition. The constructor resolves the current-user service from the shared
 * object container and creates the parser, which the selection method reads on each request.
 */
using PrivaVia.Product.F2.Common.SearchTemplates.DTOs;
using System.Linq;
using PrivaVia.Castle;
using PrivaVia.Utility;
using log4net;
using PrivaVia.Cabinet.Server.Server.SearchTemplates.SearchTemplatesParsing;
using FileWatch = PrivaVia.Cabinet.Server.Server.TaskManagement.FileWatchParser<string, PrivaVia.Cabinet.Server.Server.SearchTemplates.SearchTemplatesParsing.SearchTemplateDefinition>;
using PrivaVia.ErrorHandling;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.FileHandling;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.SearchTemplates.Utility;
using System.ServiceModel;

namespace PrivaVia.Cabinet.Server.Server.SearchTemplates
{
    public class SearchTemplatesService
    {
        private static readonly ILog Logger = LogManager.GetLogger(typeof(SearchTemplatesService));
        private static readonly LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;

        private ICurrentUserService CurrentUserService;
        private SearchTemplatesParser TemplatesParser;

        public SearchTemplatesService() {
            // Resolve succeeds only if ICurrentUserService is registered in the container before
            // this service is constructed.
            CurrentUserService = ObjectContainer.Instance.Resolve<ICurrentUserService>();
            TemplatesParser = new SearchTemplatesParser();
        }

        /// <summary>
        /// Builds the templates from the parser's current collection on every call.
        /// </summary>
        public SearchTemplatesDTO GetSearchTemplatesSelection()
        {
            var selection = new SearchTemplatesDefinition();
            var parseResult = TemplatesParser.GetCollection();
            // ToList turns the parser's items into a list before they are stored in the selection.
            selection.Templates = parseResult.Items.ToList();
            return selection.ToDTO();
        }
    }
}
