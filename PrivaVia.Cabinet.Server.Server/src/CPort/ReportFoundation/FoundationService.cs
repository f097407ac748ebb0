/*
 * Serves report foundations to callers. It reads them from the resolved repository, drops those
 * whose license key is not enabled, and renames each foundation, its columns and its custom
 * operators with localized text before mapping them to DTOs. The list methods are lazy LINQ
 * chains, so the license checks and translation run again each time a result is enumerated.
 * Translation writes the names into the foundation objects themselves.
 */
namespace PrivaVia.Cabinet.Server.Server.CPort.ReportFoundation
{
    using System.Collections.Generic;
    using System.Linq;
    using PrivaVia.Cabinet.Server.Server.CPort.ReportFoundation.Mappers;
    using PrivaVia.Cabinet.Server.Server.CPort.ReportFoundation.Repositories;
    using PrivaVia.Castle;
    using PrivaVia.Log;
    using PrivaVia.Product.F2.Common.License;
    using PrivaVia.Utility;
    using PrivaVia.Utility.StringExtensions;
    using global::CPort.Domain.Foundation;
    using global::CPort.Domain.Interfaces;
    using global::CPort.Domain.Report;
    using global::CPort.Domain.Report.Conditions;

    /// <summary>
    /// Service for fetching information about the report foundations
    /// </summary>
    public class FoundationService : IFoundationService
    {
        private static readonly LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;

        private static readonly ILog Logger = LogManager.GetLogger(typeof(FoundationService));

        /// <summary>
        /// Resolved from the container on every access, so each call uses whatever instance the
        /// container hands out at that moment.
        /// </summary>
        private static IFoundationRepository Repository
            => ObjectContainer.PrivaViaInstance.Resolve<IFoundationRepository>();

        /// <inheritdoc />
        public IEnumerable<FoundationDTO> GetFoundations()
            => Repository.Get()
                         .Where(LicenseIsActive)
                         .Select(TranslateFoundationProperties)
                         .Select(FoundationMapper.ToDTO);

        /// <inheritdoc />
        public IEnumerable<string> GetFoundationIds()
            => Repository.Get()
                         .Where(LicenseIsActive)
                         .Select(foundation => foundation.Id);

        /// <inheritdoc />
        public FoundationDTO GetFoundation(string foundationId)
            => FoundationMapper.ToDTO(this.GetFoundationDefinition(foundationId));

        /// <inheritdoc />
        public FoundationDefinition GetFoundationDefinition(string foundationId)
        {
            // Unlike GetFoundations, neither this path nor GetFoundation checks the license key. A
            // foundation can therefore be fetched by id even when the list leaves it out.
            FoundationDefinition fd = Repository.Get(foundationId);
            var foundationWithTranslations = TranslateFoundationProperties(fd);
            return foundationWithTranslations;
        }

        private bool LicenseIsActive(FoundationDefinition foundation)
        {
            // A foundation without a license key is always included. Only keyed foundations cost a
            // license service lookup and an Info log entry on each check.
            if (foundation.LicenseKey.IsNullOrEmpty())
                return true;
            
            var licenseService = ObjectContainer.PrivaViaInstance.Resolve<ILicenseService>();
            var hasLicense = licenseService.IsEnabledInLicense(foundation.LicenseKey);
            Logger.Info($"License: {foundation.LicenseKey} has enabled status: {hasLicense}");
            return hasLicense;
        }

        private static FoundationDefinition TranslateFoundationProperties(FoundationDefinition foundation)
        {
            foundation.Name = GetTranslation(foundation);

            foreach (var reportFoundationColumn in foundation.Columns)
                reportFoundationColumn.Name = GetTranslation(reportFoundationColumn);

            // Custom operators are localized by their Id alone, without the key fallback and
            // context suffix that GetTranslation applies.
            foreach (var customOp in foundation.CustomOperators)
                customOp.Name = _(customOp.Id);
            
            return foundation;
        }

        private static string GetTranslation(ITranslatable translatableObject)
        {
            // The key falls back to Id when TranslationKey is null or empty, and the context is
            // appended with no separator. For example, Id "Sales" with no key and context "Report"
            // gives the lookup id "SalesReport".
            var translationId = translatableObject.TranslationKey.IsNullOrEmpty() 
                ? translatableObject.Id : translatableObject.TranslationKey;

            if (!translatableObject.TranslationContext.IsNullOrEmpty())
                translationId += translatableObject.TranslationContext;

            return _(translationId);
        }
    }
}
