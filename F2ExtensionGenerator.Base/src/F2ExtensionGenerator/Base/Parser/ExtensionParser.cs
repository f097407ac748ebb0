/*
 * Supplies the common groundwork for extension parsers. It holds the generator configuration and
 * an error handler whose collect-all mode comes from that configuration, and it builds XML reader
 * settings that validate against two schemas. It seeds an extension's identifier scope with
 * built-in properties and, on request, with login-related record and list types. GetExpression
 * parses a single expression string against the extension's identifier scope, adding a list named
 * Parent for the duration when a parent list is given, and returns null when evaluation fails.
 */
using PrivaVia;
using PrivaVia.F2.SelfService.Common;
using PrivaVia.F2.UIRules.Utility;
using PrivaVia.F2.UIRules.Utility.ExpressionConversion;
using PrivaVia.F2.UIRules.Utility.Methods;
using PrivaVia.F2.UIRules.Utility.Types;
using PrivaVia.Utility;
using CuttingEdge.Conditions;
using F2ExtensionGenerator.Base.Specification;
using F2ExtensionGenerator.Base.Specification.DisplayTypes;
using F2ExtensionGenerator.Base.Specification.Properties;
using F2ExtensionGenerator.Base.Specification.Types;
using log4net;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using SimpleProperty = F2ExtensionGenerator.Base.Specification.Properties.SimpleProperty;
using Property = F2ExtensionGenerator.Base.Specification.Properties.Property;
using ListProperty = F2ExtensionGenerator.Base.Specification.Properties.ListProperty;
using RecordType = F2ExtensionGenerator.Base.Specification.Types.RecordType;
using ListType = F2ExtensionGenerator.Base.Specification.Types.ListType;

namespace F2ExtensionGenerator.Base.Parser
{
    public abstract class ExtensionParser
    {
        protected XmlNamespaceManager NSMgr { get; set; }

        public GeneratorConfiguration Configuration { get; private set; }

        /// <summary>
        /// Settable after construction, so a caller can replace the handler made in the
        /// constructor; GetErrors always reads whichever handler is current at the time of the
        /// call.
        /// </summary>
        public ExtensionErrorHandler ErrorHandler { get; set; }


        /// <summary>
        /// The configuration must not be null: its CollectAllErrors flag is read at once to build
        /// the error handler, so a null argument fails here with NullReferenceException.
        /// </summary>
        public ExtensionParser(GeneratorConfiguration configuration)
        {
            Configuration = configuration;
            ErrorHandler = new ExtensionErrorHandler(configuration.CollectAllErrors);
        }

        /// <summary>
        /// Returns the bare file name, without directory or extension, as the file system spells
        /// it; for example, a search for C:\x\F2.xml that finds f2.xml yields 'f2'. The name part
        /// is passed as a search pattern, so when nothing matches, indexing the empty array throws
        /// IndexOutOfRangeException, and when several match, the first entry returned wins.
        /// </summary>
        public static string GetFilenameAsItIsOnDisc(string filename)
        {
            string dir = Path.GetDirectoryName(filename);
            // GetFiles will find all files matching the given filename. This includes cases where the filename
            // has a different case, for instance if src = f2 on disk, but we're searching for F2 we'll use GetFiles.
            string[] matchingFiles = Directory.GetFiles(dir, Path.GetFileName(filename));

            return Path.GetFileNameWithoutExtension(matchingFiles[0]);
        }

        /// <summary>
        /// Builds settings that validate against the generator schema, taken from XsdFilepath when
        /// set and otherwise from F2ExtensionGenerator.xsd in BaseDirectory, plus SharedTypes.xsd.
        /// Readers created from these settings also skip whitespace-only nodes.
        /// </summary>
        public static XmlReaderSettings GetReaderSettings(GeneratorConfiguration cfg)
        {
            var settings = new XmlReaderSettings();
            string filepath = !string.IsNullOrEmpty(cfg.XsdFilepath) ? cfg.XsdFilepath : Path.Combine(cfg.BaseDirectory, "F2ExtensionGenerator.xsd");
            XmlUrlResolver resolver = new XmlUrlResolver();
            settings.Schemas.XmlResolver = resolver; //Overriden xmlreader (needed for local schema use)
            settings.Schemas.Add("http://privavia.com/f2extension-generator/schema/", filepath);

            // SharedTypes.xsd is looked up beside whichever generator schema was chosen above, so
            // both files must sit in the same directory.
            string sharedTypesFilepath = Path.Combine(Path.GetDirectoryName(filepath), "SharedTypes.xsd");
            settings.Schemas.Add(PrivaVia.F2.SelfService.Common.Constants.SharedTypesNamespace, sharedTypesFilepath);
            settings.ValidationType = ValidationType.Schema;
            settings.IgnoreWhitespace = true;

            return settings;
        }

        /// <summary>
        /// Declares predefined identifiers in the extension's scope: four simple properties, of
        /// which only Builtin_Identity is not excluded from the submission service. With
        /// addLoginIdentifiers set it also declares two key/value record types, a list type over
        /// each of them, and five Identity_ properties. It is virtual, so a derived parser can
        /// extend or replace the set.
        /// </summary>
        protected virtual void AddExtraPredefinedIdentifiers(Extension ext, bool addLoginIdentifiers)
        {
            Property builtinId = new SimpleProperty(ext, "Builtin_Identity", "Builtin_Identity", ExpressionType.StringType, "string", null, null, true) { DisplayType = new BasicDisplayType(), IsPredefinedProperty = true };
            // CurrentPage is the only integer built-in, and its C# type is the nullable int?.
            Property currentPage = new SimpleProperty(ext, "CurrentPage", "CurrentPage", ExpressionType.IntegerType, "int?", null, null, false) { DisplayType = new BasicDisplayType(), IsPredefinedProperty = true, ExcludeFromSubmissionService = true };
            Property builtinExtId = new SimpleProperty(ext, "Builtin_ExtensionId", "Builtin_ExtensionId", ExpressionType.StringType, "string", null, null, true) { DisplayType = new BasicDisplayType(), IsPredefinedProperty = true, ExcludeFromSubmissionService = true };
            Property builtinCurrentLang = new SimpleProperty(ext, "CurrentLanguage", "CurrentLanguage", ExpressionType.StringType, "string", null, null, false) { DisplayType = new BasicDisplayType(), IsPredefinedProperty = true, ExcludeFromSubmissionService = true };

            ext.IdentifierScope.DeclareProperty(builtinId);
            ext.IdentifierScope.DeclareProperty(currentPage);
            ext.IdentifierScope.DeclareProperty(builtinExtId);
            ext.IdentifierScope.DeclareProperty(builtinCurrentLang);

            if (addLoginIdentifiers)
            {
                // Both record types are built anew on each call, so every extension gets its own
                // instances rather than shared ones.
                RecordType KeyValueRecordType = new RecordType("KeyValueRecordType", new List<Property>
                {   new SimpleProperty( ext, "Key", "Key", ExpressionType.StringType, "string",null, null, true){ DisplayType = new BasicDisplayType(), IsPredefinedProperty = true },
                    new SimpleProperty( ext, "Value", "Value", ExpressionType.StringType,"string", null, null, true){ DisplayType = new BasicDisplayType(), IsPredefinedProperty = true }});
                RecordType KeyValueBoolRecordType = new RecordType("KeyValueBoolRecordType", new List<Property>
                {   new SimpleProperty( ext, "Key", "Key", ExpressionType.StringType,"string", null, null, true){ DisplayType = new BasicDisplayType(), IsPredefinedProperty = true },
                    new SimpleProperty( ext, "Value", "Value", ExpressionType.BoolType,"bool", null, null, true){ DisplayType = new BasicDisplayType(), IsPredefinedProperty = true },
                    new SimpleProperty( ext, "ScopeKey", "Scope Key", ExpressionType.StringType,"string",  null, null, true){ DisplayType = new BasicDisplayType(), IsPredefinedProperty = true },
                    new SimpleProperty( ext, "ScopeValue", "Scope Value", ExpressionType.StringType,"string", null, null, true){ DisplayType = new BasicDisplayType(), IsPredefinedProperty = true }});

                // The list types are registered under the names passed here, which differ from the
                // local variable names.
                ListType KeyValueRecordListType = new ListType("KeyValueListType", KeyValueRecordType);
                ListType KeyValueBoolRecordListType = new ListType("KeyValueBoolListType", KeyValueBoolRecordType);
                
                // Identity_Claims and Identity_Required share the key/value list type, while
                // Identity_Privileges uses the list of records holding a bool value with a scope
                // key and scope value.
                Property Identity_Claims = new ListProperty(ext, "Identity_Claims", "Identity_Claims", null, KeyValueRecordListType, true) { DisplayType = new BasicDisplayType(), IsPredefinedProperty = true };
                Property Identity_Required = new ListProperty(ext, "Identity_Required", "Identity_Required", null, KeyValueRecordListType, true) { DisplayType = new BasicDisplayType(), IsPredefinedProperty = true };
                Property Identity_Privileges = new ListProperty(ext, "Identity_Privileges", "Identity_Privileges", null, KeyValueBoolRecordListType, true) { DisplayType = new BasicDisplayType(), IsPredefinedProperty = true };
                Property Identity_Identity = new SimpleProperty(ext, "Identity_Identity", "Identity_Identity", ExpressionType.StringType, "string", null, null, true) { DisplayType = new BasicDisplayType(), IsPredefinedProperty = true };
                Property Identity_Display = new SimpleProperty(ext, "Identity_Display", "Identity_Display", ExpressionType.StringType, "string", null, null, true) { DisplayType = new BasicDisplayType(), IsPredefinedProperty = true };

                // Each record type is declared before the list type built on it, and both come
                // before the properties typed with those lists.
                ext.IdentifierScope.DeclareRecordType(KeyValueRecordType);
                ext.IdentifierScope.DeclareListType(KeyValueRecordListType);
                ext.IdentifierScope.DeclareRecordType(KeyValueBoolRecordType);
                ext.IdentifierScope.DeclareListType(KeyValueBoolRecordListType);
                ext.IdentifierScope.DeclareProperty(Identity_Claims);
                ext.IdentifierScope.DeclareProperty(Identity_Required);
                ext.IdentifierScope.DeclareProperty(Identity_Privileges);
                ext.IdentifierScope.DeclareProperty(Identity_Identity);
                ext.IdentifierScope.DeclareProperty(Identity_Display);
            }
        }

        public List<string> GetErrors()
        {
            return ErrorHandler.GetErrors();
        }

        /// <summary>
        /// Atempts t oconvert the current string into an expression.
        /// if it fails it returns null (wthout raising an error).
        /// </summary>
        /// <param name="src">the textual representation of the expression</param>
        /// <param name="ext">the extension related to the expression</param>
        /// <param name="parentList">any parent list property</param>
        /// <returns>the resulting expression object</returns>
        public static Expr GetExpression(string src, IExtensionIdentifierInfo ext, ListProperty parentList = null)
        {
            Expr result;

            // The copy keeps the parent list's type and constancy but is renamed Parent and
            // promoted in a freshly pushed scope, so the expression can refer to it by that name.
            // The finally block pops that scope whether parsing succeeds or fails, which leaves
            // the caller's scope depth unchanged.
            try
            {
                Property parentCopy;
                if (parentList != null)
                {
                    parentCopy = new ListProperty(ext, "Parent", "Parent", null, parentList.Type, parentList.IsConstant);
                    ext.PushScope();
                    ext.IdentifierScope.PromoteList(parentCopy);
                }

                // Fresh method and class-type repositories are built on every call; nothing is
                // cached between expressions.
                IMethodRepository methods = StandardMethods.BuildRepository();
                IClassTypeRepository classTypes = StandardClassTypes.BuildRepository();


                //Parse expression and determine resulting type
                result = PrivaVia.F2.UIRules.Utility.ExpressionParser.ParseAndConvert(
                    src, SelfServiceExpressionConversion.SelfServiceExpressionConverterSettings,
                    ext.IdentifierScope, methods, classTypes, null);


            }
            catch (EvaluationException)
            {
                // Only EvaluationException becomes a null result; any other exception still
                // propagates, after the finally block has popped the scope.
                return null;//errors are stored in the error handler.
            }
            finally
            {
                if (parentList != null)
                {
                    ext.PopScope();
                }
            }

            return result;
        }



        /// <summary>
        /// Static, so a single setting object keyed FireAndForget is shared by every derived parser
        /// type.
        /// </summary>
        protected static AppSetting<bool> FireAndForgetAppSetting = new AppSetting<bool>("FireAndForget", false, false);

    }
}
