/*
 * Reads a security group import XML file, validating it against SecurityGroupsImport.xsd while it
 * is read. After deserialization, the result is checked and missing lists are replaced with empty
 * ones. A summary of authorities and groups is then logged at debug level. Serializer failures
 * reported as InvalidOperationException are rethrown as SecurityGroupImportParserException, with
 * the inner cause appended to the message.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using PrivaVia.Cabinet.Server.Server.SecurityGroups.Import.Spec;
using PrivaVia.ErrorHandling;
using PrivaVia.FileHandling;
using PrivaVia.Utility;
using log4net;

namespace PrivaVia.Cabinet.Server.Server.SecurityGroups.Import;

public class SecurityGroupImportParser {
    private readonly ProtectedXmlSerializer<SecurityGroupsImportDefinition> serializer = new();

    private static readonly ILog logger = LogManager.GetLogger(typeof(SecurityGroupImportParser));

    public SecurityGroupsImportDefinition ParseFile(string file) {
        logger.Debug("Parsing import file " + file);
        var readerSettings = CreateXmlReaderSettings("SecurityGroupsImport.xsd");

        try
        {
            logger.Debug("Reading xml file");
            var importDefinition = serializer.Deserialize(file, readerSettings);

            ValidateAndNormalizeImportData(importDefinition);

            LogInfoOnImportData(importDefinition);

            return importDefinition;
        } 
        catch (InvalidOperationException ex)
        {
            var msg = $"Invalid xml in import-file {file}.\r\n" +
                      $"Make sure the import-file conforms to schema in SecurityGroupImport.xsd.\r\n" +
                      $"Details: {ex.Message}";
            // The inner exception's message is appended, so the underlying cause reaches the
            // caller along with the outer message.
            var innerMsg = ex.InnerException?.Message;
            if(innerMsg != null)
                msg += Environment.NewLine + innerMsg;
            throw new SecurityGroupImportParserException(msg, ex);
        }
    }
    
    /// <summary>
    /// The handler throws, so the first schema or document error aborts the read instead of being
    /// collected. The same handler is used for reading the schema and for validating the document.
    /// Schema syntax errors and a missing schema file both surface as ValidationException.
    /// </summary>
    private static XmlReaderSettings CreateXmlReaderSettings(string schemaFile) {
        ValidationEventHandler validationError = (s, e) =>
        {
            throw new ValidationException(e.Message);
        };

        var settings = new XmlReaderSettings()
        {
            ValidationType = ValidationType.Schema,
        };

        try
        {
            settings.Schemas.Add(ParseSchema(schemaFile, validationError));
        }
        catch (XmlSchemaException e)
        {
            throw new ValidationException(e.SourceUri + " is invalid.");
        }
        catch (FileNotFoundException e)
        {
            throw new ValidationException(e.Message);
        }

        settings.ValidationEventHandler += validationError;

        return settings;
    }
    
    private static XmlSchema ParseSchema(string schemaFile, ValidationEventHandler onValidationError)
    {
        // The using block disposes the reader as soon as the schema object has been read.
        using (var xmlReader = new XmlTextReader(schemaFile))
            return XmlSchema.Read(xmlReader, onValidationError);
    }
    
    /// <summary>
    /// Turns a null result into an ApplicationException and requires an Authority element in every
    /// entry. It replaces absent Authorities and Groups lists with empty ones, which
    /// LogInfoOnImportData relies on. Group synchronization keys must be unique across all
    /// authorities, ignoring case. Example: "HR" under one authority and "hr" under another throw
    /// ValidationException.
    /// </summary>
    private void ValidateAndNormalizeImportData(SecurityGroupsImportDefinition? importData) {
        logger.Debug("Validating xml read from file");
        // make sure all exepected data is available
        if(importData == null)
            throw new ApplicationException("Empty import data returned from deserialization");

        importData.Authorities ??= new();
 
        // Extra validation for the needed data:
        var uniqueKeys = new HashSet<string>(StringComparer.InvariantCultureIgnoreCase);
        foreach (var authority in importData.Authorities)
        {
            if (authority.Authority == null)
                throw new ApplicationException("Null Authority returned from deserialization");

            authority.Groups ??= new();

            foreach (var key in authority.Groups.Select(g => g.SynchronizationKey))
            {
                if (uniqueKeys.Contains(key))
                    throw new ValidationException($"The synchronization-key '{key}' is used for multiple groups. Make sure each group has its own synchronizationkey.");

                uniqueKeys.Add(key);
            }
        }
    }
    
    /// <summary>
    /// Must run after ValidateAndNormalizeImportData, which guarantees non-null Authorities, Groups
    /// and Authority values.
    /// </summary>
    private void LogInfoOnImportData(SecurityGroupsImportDefinition importDefinition)
    {
        var sb = new StringBuilder();
        foreach (var authority in importDefinition.Authorities)
        {
            sb.AppendLine($"For authority with sync-key {authority.Authority.SynchronizationKey}: ");
            foreach (var group in authority.Groups)
            {
                sb.AppendLine($"  {group.Name} (syncKey={group.SynchronizationKey})"); 
            }
        }
        logger.Debug("Info on groups read from importfile:" + Environment.NewLine + sb.ToString());
    }
}
