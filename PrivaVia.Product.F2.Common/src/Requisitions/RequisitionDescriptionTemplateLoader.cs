/*
 * Reads requisition description templates from the XML files in one directory and caches them on
 * the first GetTemplates call. Each file's root needs a Title attribute and text of at most 4000
 * characters. Files that fail those checks or hold malformed XML are logged and skipped, and a
 * missing directory gives an empty list. The cache is never reset, so file changes are not seen by
 * the same instance.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;
using log4net;

namespace PrivaVia.Product.F2.Common.Requisitions
{
    public class RequisitionDescriptionTemplateLoader
    {
        private static ILog _logger = LogManager.GetLogger(typeof(RequisitionDescriptionTemplateLoader));

        private string _directory;
        private List<RequisitionDescriptionTemplateDTO> _templates;

        public RequisitionDescriptionTemplateLoader(string directory)
        {
            _directory = directory;
        }
        
        public List<RequisitionDescriptionTemplateDTO> GetTemplates()
        {
            // An empty list is cached too, because only null triggers loading. If loading throws,
            // _templates stays null and the next call tries again.
            if (_templates == null)
            {
                _templates = LoadTemplates();
            }

            return _templates;
        }

        private List<RequisitionDescriptionTemplateDTO> LoadTemplates()
        {
            List<RequisitionDescriptionTemplateDTO> templates = new List<RequisitionDescriptionTemplateDTO>();

            _logger.DebugFormat("Loading requisition description templates from {0}", _directory);

            try
            {
                // Searches only the top level of the directory for the *.xml pattern.
                IEnumerable<string> files = Directory.EnumerateFiles(_directory, "*.xml");
                foreach (string file in files)
                {
                    try
                    {
                        XDocument definition = XDocument.Load(file);

                        XAttribute title = definition.Root.Attribute("Title");

                        if (title == null)
                        {
                            _logger.WarnFormat("Could not load file '{0}'. No Title attribute on Description element", Path.GetFileName(file));
                            continue;
                        }

                        // Root.Value joins the text of all descendants, so nested tags are dropped
                        // and only their text remains.
                        string description = definition.Root.Value;
                        
                        // A description of 4001 characters is skipped, while exactly 4000 is
                        // accepted.
                        if (description.Length > 4000)
                        {
                            _logger.WarnFormat("Could not load file '{0}'. Description is longer than 4000 characters", Path.GetFileName(file));
                            continue;
                        }

                        // Name is the file name without its extension, so "Standard.xml" becomes
                        // "Standard".
                        templates.Add(new RequisitionDescriptionTemplateDTO
                        {
                            Name = Path.GetFileNameWithoutExtension(file),
                            Title = title.Value,
                            Content = description
                        });
                    }
                    catch (System.Xml.XmlException ex)
                    {
                        // Only XML parse errors are skipped per file; other exceptions escape,
                        // since the outer handler catches only a missing directory.
                        _logger.Warn(String.Format("Could not load file '{0}'", Path.GetFileName(file)), ex);
                    }
                }
            }
            catch (DirectoryNotFoundException ex)
            {
                _logger.Warn("Directory not found", ex);
            }

            return templates;
        }
    }
}
