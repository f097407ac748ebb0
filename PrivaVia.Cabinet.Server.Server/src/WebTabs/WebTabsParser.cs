/*
 * Loads the web tabs configuration file into a WebTabsDefinition, relying on SingleFileWatchParser
 * for its paths and file watcher. Parse validates the XML against WebTabs.xsd, deserializes it and
 * filters the main, dossier and case tab lists. A tab is kept only if its IsVisible expression
 * evaluates true for the current user. A missing file or any exception is logged and returns null,
 * and WebTabsService turns that null into an empty DTO.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using PrivaVia.Cabinet.Server.Server.Parsing;
using PrivaVia.Castle;
using PrivaVia.FileHandling;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Product.F2.Common.WebTabs;
using PrivaVia.Utility;
using log4net;
using PrivaVia.Product.F2.Common;

namespace PrivaVia.Cabinet.Server.Server.WebTabs
{
    public class WebTabsParser : SingleFileWatchParser<WebTabsDefinition>
    {
        /// <summary>
        /// Resolved from the container on every access, so it reflects the user of the current
        /// call.
        /// </summary>
        protected static ICurrentUserInformation CurrentUserInformation => ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>().Context;
        protected static EsdhUserInfo CurrentUserInfo => CurrentUserInformation.CurrentUserInfo;
        private ProtectedXmlSerializer<WebTabsDefinition> WebTabsXmlSerializer { get; } = new ProtectedXmlSerializer<WebTabsDefinition>();
        private BooleanTextParser BooleanTextParser { get; } = new BooleanTextParser();

        public WebTabsParser()
        {
            // Sets the source and schema locations from the two app settings together with the two
            // relative paths. The watcher is then limited to the config file name.
            SetAppSettingsKeysSingleFile(ConfigurationManager.AppSettings["WebTabs.ConfigurationPath"], ConfigurationManager.AppSettings["WebTabs.SchemaDir"], "WebTabs/WebTabs.config", "WebTabs/");
            Watcher.Filter = "WebTabs.config";
        }

        protected override WebTabsDefinition Parse()
        {
            try
            {
                // File.Exists is false for a null path or one that cannot be accessed, and that
                // leads to the warning path.
                if (File.Exists(SourcePath))
                {
                    var xmlReaderSettings = CreateXmlReaderSettings("WebTabs.xsd");
                    var webTabsDefinition = WebTabsXmlSerializer.Deserialize(SourcePath, xmlReaderSettings);
                    RemoveNonVisibleTabs(webTabsDefinition);
                    return webTabsDefinition;
                }

                Logger.WarnFormat("No web tabs config file at '{0}'.", SourcePath);
                return null;
            }
            catch (Exception ex)
            {
                // Failures in schema validation, deserialization or visibility evaluation all end
                // here and give null instead of a definition.
                Logger.Error("Failed parsing web tabs config", ex);
                return null;
            }
        }

        private void RemoveNonVisibleTabs(WebTabsDefinition webTabsDefinition)
        {
            RemoveNonVisibleMainWindowTabs(webTabsDefinition);
            RemoveNonVisibleDossierWindowTabs(webTabsDefinition);
            RemoveNonVisibleCaseWindowTabs(webTabsDefinition);
        }

        private void RemoveNonVisibleMainWindowTabs(WebTabsDefinition webTabsDefinition)
        {
            webTabsDefinition.MainWindowTabs = ParseAndRemoveNonVisibleTabs(webTabsDefinition.MainWindowTabs);
        }

        private void RemoveNonVisibleDossierWindowTabs(WebTabsDefinition webTabsDefinition)
        {
            webTabsDefinition.DossierWindowTabs = ParseAndRemoveNonVisibleTabs(webTabsDefinition.DossierWindowTabs);
        }

        private void RemoveNonVisibleCaseWindowTabs(WebTabsDefinition webTabsDefinition)
        {
            webTabsDefinition.CaseWindowTabs = ParseAndRemoveNonVisibleTabs(webTabsDefinition.CaseWindowTabs);
        }

        /// <summary>
        /// Builds a new list in the original order and leaves the deserialized list unchanged. A
        /// null list throws, and the exception is caught in Parse.
        /// </summary>
        private List<WebTabDefinition> ParseAndRemoveNonVisibleTabs(List<WebTabDefinition> tabsToParse)
        {
            var newTabs = new List<WebTabDefinition>();
            foreach (var tab in tabsToParse)
            {
                // Evaluates the tab's IsVisible text as a DataField element named by the tab
                // title. The current user's id is looked up again for every tab.
                if (BooleanTextParser.ParseAndEvaluateIsVisible(tab.IsVisible, ElementType.DataField, tab.Title, UserHandler.GetUserId(CurrentUserInfo)))
                {
                    newTabs.Add(tab);
                }
            }
            return newTabs;
        }
    }
}
