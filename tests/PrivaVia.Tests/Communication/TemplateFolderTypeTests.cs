/*
 * Checks which folder type TemplateService.GetTypeFromTSL gives a new template folder, based on
 * the type of its parent location. Each InlineData row is one case.
 */
using PrivaVia.Cabinet.Server.Server.Templates;
using PrivaVia.Product.F2.Common;
using Xunit;

namespace PrivaVia.Tests.Communication
{
    public class TemplateFolderTypeTests
    {
        /// <summary>
        /// A parent that is the top authority gives an Organization folder. An Authority parent
        /// gives an Authority folder, unchanged.
        /// </summary>
        [Theory]
        [InlineData(TemplateLocation.LocationType.IsTopAuthority, TemplateLocation.LocationType.Organization)]
        [InlineData(TemplateLocation.LocationType.Authority, TemplateLocation.LocationType.Authority)]
        public void A_new_template_folder_under_the_top_organization_is_an_organization_folder(
            TemplateLocation.LocationType parent, TemplateLocation.LocationType expected)
        {
            Assert.Equal(expected, TemplateService.GetTypeFromTSL(new TemplateLocation { Type = parent }));
        }
    }
}
