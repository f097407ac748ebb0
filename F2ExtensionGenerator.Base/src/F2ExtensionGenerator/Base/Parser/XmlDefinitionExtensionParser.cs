/*
 * Turns one XML extension definition file into a MyCasesExtension and gathers every problem found
 * on the way in the Errors list instead of stopping at the first one. Parse builds the path and
 * extension name, ParseDefinition deserializes the XML and runs the Load helpers in a fixed order,
 * and the collected errors go to ErrorHandler at the end. The order matters because later steps
 * read state set by earlier ones on the shared extension object: validator lists, the identifier
 * scope and the queries. LoadLayouts also fills defaults into the deserialized page definitions
 * before building and checking the two-page layout.
 */
using PrivaVia.F2.SelfService.Common.ExternalValidators;
using PrivaVia.Linq;
using PrivaVia.Utility;
using PrivaVia.F2.UIRules.Utility;
using PrivaVia.F2.UIRules.Utility.ExpressionConversion;
using PrivaVia.F2.UIRules.Utility.Methods;
using PrivaVia.F2.UIRules.Utility.Types;
using F2ExtensionGenerator.Base.Definitions;
using F2ExtensionGenerator.Base.Definitions.MyCases;
using F2ExtensionGenerator.Base.Definitions.MyCases.Layout;
using F2ExtensionGenerator.Base.Specification;
using F2ExtensionGenerator.Base.Specification.DisplayTypes;
using F2ExtensionGenerator.Base.Specification.InternalValidators;
using F2ExtensionGenerator.Base.Specification.Properties;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Xml;
using System.Xml.Serialization;
using PrivaVia.F2.SelfService.Common;
using F2ExtensionGenerator.Base.Specification.ExternalValidators;

using Property = F2ExtensionGenerator.Base.Specification.Properties.Property;
using ExternalValidation = F2ExtensionGenerator.Base.Specification.ExternalValidators.ExternalValidation;
namespace F2ExtensionGenerator.Base.Parser
{
    /// <summary>
    /// Errors is replaced at the start of each Parse call, so it only holds the messages from the
    /// most recent file.
    /// </summary>
    public class XmlDefinitionExtensionParser : ExtensionParser, IExtensionParser
    {
        public List<string> Errors { get; private set; }

        public XmlDefinitionExtensionParser(GeneratorConfiguration configuration) : base(configuration)
        {
        }

        /// <summary>
        /// Returns the extension even when errors were found; errors are handed to ErrorHandler
        /// rather than thrown from here.
        /// </summary>
        public Extension Parse(string filename, XmlReaderSettings xmlReaderSettings)
        {
            Errors = new List<string>();
            
            // ISSUE: filename is not consistent, but is used for three different purposes:
            // 1) Where the file is (file system info)
            // 2) Name for the extension (without .xml)
            // 3) Identification of the file among other extension definition files.
            
            var filepath = System.IO.Path.Combine(Configuration.BaseDirectory, filename);// filename is path+name
            var nameInFileSystem = GetFilenameAsItIsOnDisc(Configuration.BaseDirectory + @"\" + filename);
            // Cuts the name at its last dot, so "Cases.xml" becomes "Cases" and "a.b.xml" becomes
            // "a.b"; a name with no dot makes LastIndexOf return -1 and Remove throw.
            nameInFileSystem = nameInFileSystem.Remove(nameInFileSystem.LastIndexOf('.')); // removes '.xml'

            var ext = ParseDefinition(filepath, nameInFileSystem, xmlReaderSettings);
            if (Errors.Count > 0)
            {
                ErrorHandler.handleErrors(Errors);
            }
            return ext;
        }


        private MyCasesExtension ParseDefinition(string filepath, string extName, XmlReaderSettings xmlReaderSettings)
        {
            using (var reader = new System.IO.StreamReader(filepath))
            using (XmlReader r = XmlReader.Create(reader, xmlReaderSettings))
            {
                // The whole file maps onto MyCasesDefinition through XmlSerializer; reader
                // settings from the caller apply while it reads.
                var serializer = new XmlSerializer(typeof(Definitions.MyCases.MyCasesDefinition));
                var def = (Definitions.MyCases.MyCasesDefinition)serializer.Deserialize(r);

                var ext = new MyCasesExtension(Configuration, extName);

                ext.ExtensionTitle = def.Title;
                ext.Web = LoadWebInformation(def.Pages);
                ext.InlineValidators = LoadInlineValidators(def.Validators);
                ext.ExternalValidators = LoadExternalValidators(def.Validators);
                // Login is loaded only after both validator lists are set on ext, because
                // LoadLoginInformation resolves validation names through ext.
                ext.Login = LoadLoginInformation(ext, def.Login);
                ext.Languages = LoadLanguages(def.Languages);
                // The predefined identifiers, including Id, must be declared before the queries
                // and layout expressions are handled, since both use ext.IdentifierScope.
                AddExtraPredefinedIdentifiers(ext, def.Login != null);
                ext.Queries = LoadCustomQueries(def.CustomQueries, ext.IdentifierScope);
                ext.MyCasesLayout = LoadLayouts(def.Pages, ext); // uses ext.Queries and ext.IdentifierScope

                // Validation runs last, after every validator is in place, and only adds messages;
                // it does not change ext.
                Validate(ext);

                return ext;
            }
        }

        #region Validate

        private void Validate(MyCasesExtension ext)
        {
            var nameOverlap = ext.ValidatorNameOverlap();
            // Every repeated name is listed in one message, for example overlap names a and b give
            // "('a', 'b')".
            if (nameOverlap.Any()) Errors.Add("There are multiple Validators with the same name. These are the names that are used multiple times: ('" + string.Join("', '", nameOverlap)+"')");
        }

        #endregion

        #region Load...
        /// <summary>
        /// A null list gives an empty result. Each definition is checked in turn, and only the
        /// first failing check is reported for it.
        /// </summary>
        private List<Language> LoadLanguages(List<LanguageDefinition> languageDefinitions)
        {
            var languages = new List<Language>();
            if(languageDefinitions != null)
            { 
                foreach (var def in languageDefinitions)
                {
                    var lang = new Language(def.Key, def.Title);
                    // The language service check is skipped when no FileLocalizer.Default is set.
                    // Duplicates keep the first entry: a second "en" key is reported and dropped.
                    if (FileLocalizer.Default != null && !FileLocalizer.Default.HasLanguage(lang.Key)) Errors.Add("A language with Key '" + lang.Key + "' is not defined in the language service. Either the key is wrong, or subdirectory with dict-details is missing from the Dict directory."); 
                    else if (languages.Any(x => x.Key == lang.Key)) Errors.Add("There are multiple languages with the key: '" + lang.Key + "'");
                    else if (languages.Any(x => x.Title == lang.Title)) Errors.Add("There are multiple languages with the title: '" + lang.Title + "'");
                    else languages.Add(lang);
                }
            }
            return languages;
        }

        private List<InlineValidator> LoadInlineValidators(List<ValidatorDefinition> validators)
        {
            if(validators == null) return new List<InlineValidator>();
            // The validator list mixes both kinds, and OfType picks the inline ones by runtime
            // type. LoadExternalValidators picks the external ones from the same list.
            var inlineValidators = validators.OfType<InlineValidatorDefinition>().ToList();
            return inlineValidators.Select(v => new InlineValidator(v.Expr, v.Name, v.ErrorMessage)).ToList();
        }

        private ExternalValidatorList LoadExternalValidators(List<ValidatorDefinition> validators)
        {
            var extvs = new ExternalValidatorList();
            if (validators == null) return extvs;
            var externalValidators = validators.OfType<ExternalValidatorDefinition>().ToList();

            foreach (var v in externalValidators)
            {
                PrivaVia.F2.SelfService.Common.ExternalValidators.ExternalValidator.AuthorizationModeType authMode;
                string receiver = null;
                string secret = null;

                // JWT mode is chosen only when a JwtAuthorization element is present; any other
                // case, including no Authorization at all, falls back to PlainText with
                // SimpleSecret, which is then null when Authorization is missing.
                if (v.Authorization?.JwtAuthorization != null)
                {
                    authMode = PrivaVia.F2.SelfService.Common.ExternalValidators.ExternalValidator.AuthorizationModeType.JWT;
                    receiver = v.Authorization.JwtAuthorization.Receiver;
                    secret = v.Authorization.JwtAuthorization.Secret;
                }
                else
                {
                    authMode = PrivaVia.F2.SelfService.Common.ExternalValidators.ExternalValidator.AuthorizationModeType.PlainText;
                    secret = v.Authorization?.SimpleSecret;
                }
                

                extvs.Add(new PrivaVia.F2.SelfService.Common.ExternalValidators.ExternalValidator
                {
                    Name = v.Name,
                    Format = v.Format,
                    Inputs = v.Inputs.ToDictionary(i => i.ServiceParameter, i => i.FieldName),
                    Reaction = v.Reaction,
                    Url = v.Url,
                    AuthorizationMode = authMode,
                    Secret = secret,
                    Receiver = receiver,
                });
            }

            return extvs;
        }

        private List<CustomQueryDefinition> LoadCustomQueries(CustomQueriesDefinition customQueries, IIdentifierDeclarations identifierDeclarations)
        {
            // One secret from the shared Authorization block is copied onto every query, and the
            // query definition objects themselves are changed. A missing block leaves each Secret
            // null.
            var secret = customQueries.Authorization?.JwtAuthorization?.Secret ?? null;
            var result = new List<CustomQueryDefinition>();
            foreach (var q in customQueries.Queries)
            {
                q.Secret = secret;
                result.Add(q);
            }
            // Duplicate names are reported but the queries are still returned, so later steps see
            // them all.
            customQueries.Queries.Select(q => q.Name).NonDistinctElements().DoForEach(q => Errors.Add("At least two Queries with the name '" + q + "' exist. The names need to be unique."));
            return result;
        }

        private WebInformation LoadWebInformation(MyCasesPagesDefinition pages)
        {
            // No pages section gives null web information instead of an error.
            if(pages == null) return null;
            return new WebInformation
            {
                PageTitle = pages.Main.Title,
                PageDescription = pages.Main.Description
            };
        }

        private LoginInformation LoadLoginInformation(MyCasesExtension ext, LoginDefinition login)
        {
            if (login == null) return null;

            // Names that match neither kind of validator are reported here and then left out of
            // both lists below, because neither Where filter keeps them.
            foreach (var vald in login.Validations ?? Enumerable.Empty<ValidationDefinition>())
            {
                if(!(ext.IsExternalValidator(vald.Name) || ext.IsInlineValidator(vald.Name))) Errors.Add("No validator named '" + vald.Name + "'. The 'Name' attribute of a login-validation should referer to a Validator or InlineValidator.");
            }

            // With no Validations element both lists stay null rather than empty. A name that is
            // both inline and external ends up in both lists.
            List<InlineValidation> inlineValidations = login.Validations?.Where(v => ext.IsInlineValidator(v.Name)).Select(v => new InlineValidation() { Name = v.Name }).ToList();
            List<ExternalValidation> externalValidations =login.Validations?.Where(v => ext.IsExternalValidator(v.Name)).Select(v => new ExternalValidation() { Name = v.Name }).ToList();

            return new LoginInformation
            {
                IdentityProvider = login.IdentityProvider,
                LogoutOnSubmit = login.LogoutOnSubmit,
                InlineValidations = inlineValidations,
                ExternalValidations = externalValidations,
            };
        }
        #endregion

        #region identifier declarations


        protected override void AddExtraPredefinedIdentifiers(Specification.Extension ext, bool addLoginIdentifiers)
        {
            // The base identifiers are declared first, then an Id string property marked as
            // predefined so layout expressions can refer to it.
            base.AddExtraPredefinedIdentifiers(ext, addLoginIdentifiers);
            Property ident = new SimpleProperty(ext, "Id", "Id", ExpressionType.StringType, "string", null, null, true)
            {
                DisplayType = new BasicDisplayType(),
                IsPredefinedProperty = true
            };
            ext.IdentifierScope.DeclareProperty(ident);
        }
        #endregion

        private MyCasesLayoutDefinition LoadLayouts(MyCasesPagesDefinition pages, MyCasesExtension ext)
        {

            var layout = new MyCasesLayoutDefinition();

            // The fixed names tie the meta elements to the page names, which the details page's
            // BackTo value of "Cases" relies on.
            pages.Main.Cases.Name = "Cases";
            pages.Details.CaseDetails.Name = "CaseDetails"; 

            // Defaults replace only null or empty texts, so any message given in the XML is kept.
            // These writes change the deserialized definitions in place.
            if (string.IsNullOrEmpty(pages.Main.Cases.MessageOnError))
                pages.Main.Cases.MessageOnError = "Sorry - an error occurred while loading your cases";
            if (string.IsNullOrEmpty(pages.Details.CaseDetails.MessageOnError))
                pages.Details.CaseDetails.MessageOnError = "Sorry - an error occurred while loading case information";
            if (string.IsNullOrEmpty(pages.Main.Cases.MessageOnTooManyRows))
                pages.Main.Cases.MessageOnTooManyRows = "Some cases are not shown.";
            if (string.IsNullOrEmpty(pages.Main.Cases.TextOnNoResult))
                pages.Main.Cases.TextOnNoResult = "There are currently no cases to show...";

            // Matters is optional; when it is absent it becomes null in the list below and is
            // filtered out.
            if (pages.Details.Matters != null)
            {
                pages.Details.Matters.Name = "Matters";
                if (string.IsNullOrEmpty(pages.Details.Matters.MessageOnError))
                    pages.Details.Matters.MessageOnError =
                        "Sorry - an error occurred while loading case documents";
                if (string.IsNullOrEmpty(pages.Details.Matters.MessageOnTooManyRows))
                    pages.Details.Matters.MessageOnTooManyRows = "Some documents are not shown.";
                if (string.IsNullOrEmpty(pages.Details.Matters.TextOnNoResult))
                    pages.Details.Matters.TextOnNoResult = "There are currently no documents to show...";
            }

            MyCasesMetaElementBaseDefinition excludeWrMetaElement = null;

            // The waiting replies element is added only when ExcludeWaitingReplies is not set in
            // the definition at all; any value there leaves it out.
            if (pages.Details.ExcludeWaitingReplies == null)
                excludeWrMetaElement = new MyCasesWaitingRepliesDefinition
            {
                Name = "WaitingReplies",
                MessageOnError = "Sorry - an error occurred while loading your waiting replies",
            };

            layout.Pages = new List<MyCasesPageDefinition>
            {
                new MyCasesPageDefinition
                {
                    // The main page carries only the cases list. The details page lists case
                    // details, waiting replies and matters in that order, with absent ones removed
                    // by the null filter.
                    Title = pages.Main.Title,
                    Description = pages.Main.Description,
                    PageDataQueryName = pages.Main.PageDataQueryName,
                    Name = "Cases",
                    MetaElements = new List<MyCasesMetaElementBaseDefinition>{pages.Main.Cases}
                },
                new MyCasesPageDefinition{
                    Title=pages.Details.Title,
                    Description = pages.Details.Description,
                    PageDataQueryName = pages.Details.PageDataQueryName,
                    Name="CaseDetails",
                    BackTo = "Cases",
                    BackButtonText=pages.Details.BackButtonText,
                    MetaElements = new List<MyCasesMetaElementBaseDefinition>
                    {
                        pages.Details.CaseDetails,
                        excludeWrMetaElement,
                        pages.Details.Matters
                    }.Where(e => e != null).ToList()
                }
            };
            // Both repositories are built once and captured by the parser delegate, so every
            // expression parsed during Setup uses the same instances and ext's identifier scope.
            var methodRepo = StandardMethods.BuildRepository();
            var classTypeRepo = StandardClassTypes.BuildRepository();
            layout.Setup(new LayoutSetupArgs(ext, expr => ExpressionParser.ParseAndConvert(expr, SelfServiceExpressionConversion.SelfServiceExpressionConverterSettings, ext.IdentifierScope, methodRepo, classTypeRepo)));
            var layoutCheckArgs = new LayoutCheckArgs();
            // Check must follow Setup, since it inspects the layout that Setup prepared. Its
            // errors are copied into Errors as plain messages, and the layout is returned either
            // way.
            layout.Check(layoutCheckArgs);
            foreach (var err in layoutCheckArgs.Errors)
                Errors.Add(err.Message);
            return layout;
        }


    }
}
