/*
 * Validates Word documents against the Office 2010 file format with the Open XML SDK validator.
 * The reported errors are wrapped in a ValidationResult, which exposes them as a list, a HasErrors
 * flag and a readable text dump.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Validation;

namespace PrivaVia.OpenXml
{
    public class OpenXMLValidator
    {
        public ValidationResult ValidateWordDocument(string filepath)
        {
            // The document is opened editable, since the flag passed is true, and is disposed as
            // soon as validation returns.
            using (var document = WordprocessingDocument.Open(filepath, true))
            {
                return ValidateWordDocument(document);
            }
        }

        public ValidationResult ValidateWordDocument(WordprocessingDocument document)
        {
            var validator = new DocumentFormat.OpenXml.Validation.OpenXmlValidator(DocumentFormat.OpenXml.FileFormatVersions.Office2010);

            var errors = validator.Validate(document).ToList();

            return new ValidationResult(errors);
        }

        public class ValidationResult
        {
            private readonly List<ValidationErrorInfo> _errors;

            public bool HasErrors => Errors.Any();

            public List<ValidationErrorInfo> Errors => _errors;

            public ValidationResult(IEnumerable<ValidationErrorInfo> errors)
            {
                // Copies the sequence, so later reads of Errors do not enumerate the caller's
                // source again.
                _errors = new List<ValidationErrorInfo>(errors);
            }

            public override string ToString()
            {
                // Produces one block of Description, ErrorType, part URI and node lines per error,
                // with the blocks separated by "--" lines; an empty error list gives an empty
                // string.
                return string.Join("--\n", Errors.Select(e =>
                {
                    var sb = new StringBuilder();

                    sb.AppendLine($"Description: {e.Description}");
                    sb.AppendLine($"ErrorType: {e.ErrorType}");
                    sb.AppendLine($"Part: {e.Part.Uri}");
                    sb.AppendLine($"Node: {e.Node}");

                    return sb.ToString();
                }));
            }
        }
    }
}
