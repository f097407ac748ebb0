using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using PrivaVia.Product.F2.Common.TaskManagement;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideValidating;
using PrivaVia.Utility;
using PrivaVia.Utility.StringExtensions;
using PrivaVia.Product.F2.Common.TaskManagement.Fields;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Definitions
{
	/// <summary>
	/// A definition of a form.
	/// </summary>
	public class FormDefinition
	{
		#region properties

		/// <summary>
		/// Returns or sets the Key of the form.
		/// </summary>
		public string Key { get; set; }

		/// <summary>
		/// Returns or sets the Activation of the form.
		/// </summary>
		public ItemActivationType Activation { get; set; }

		/// <summary>
		/// Returns or sets the list of documents.
		/// </summary>
		[XmlArray("Documents")]
		[XmlArrayItem("Document")]
		public List<FormDocumentDefinition> Documents { get; set; }

		/// <summary>
		/// Returns or sets the filename.
		/// </summary>
		[XmlIgnore]
		public string FileName { get; set; }

		/// <summary>
		/// Get or set if the search templates connected to this form should be included with the form template.
		/// </summary>
		[XmlAttribute("IncludeSearchTemplates")]
		public bool IncludeSearchTemplates { get; set; }

		/// <summary>
		/// Makes an overall check of the form.
		/// </summary>
		public void Check(CheckArgs args)
		{
			Documents?.ForEach(d => d.Check(args));
		}

		public IEnumerable<Tuple<IEnumerable<RecordTypeDefinition>, string>> GetDisplayVarReferences(GetDisplayVarReferencesArgs args)
		{
			return this.Documents?.SelectMany(d => d.GetDisplayVarReferences(args)) ?? Enumerable.Empty<Tuple<IEnumerable<RecordTypeDefinition>, string>>();
		}
		#endregion properties
	}

	/// <summary>
	/// A definition of a form document.
	/// </summary>
	public class FormDocumentDefinition
	{
		#region properties

		private string _sourceDataField;

		/// <summary>
		/// Returns or sets the Key of the form document.
		/// </summary>
		[XmlAttribute("Key")]
		public string DocumentKey { get; set; }

		/// <summary>
		/// Returns or sets the DataField of the form document.
		/// </summary>
		[XmlAttribute("DataField")]
		public string DocumentDataField { get; set; }

		/// <summary>
		/// Returns or sets the SourceDataField of the form document.
		/// </summary>
		[XmlAttribute("SourceDataField")]
		public string SourceDataField
		{
			// When SourceDataField is not set it falls back to DocumentDataField, so reading it
			// never shows whether it was set explicitly.
			get { return this._sourceDataField ?? this.DocumentDataField; }
			set { this._sourceDataField = value; }
		}

		/// <summary>
		/// Returns or sets the Title of the form document.
		/// </summary>
		[XmlAttribute("Title")]
		public string Title { get; set; }

		/// <summary>
		/// Returns or sets the TargetDataField of the form document.
		/// </summary>
		[XmlAttribute("TargetDataField")]
		public string TargetDataField { get; set; }

		/// <summary>
		/// Returns or sets the record type of the form document.
		/// </summary>
		[XmlAttribute("RecordType")]
		public string RecordType { get; set; }

		[XmlAttribute("Enabled")]
		public string Enabled { get; set; }

		public void Check(CheckArgs args)
		{
			// Documents without an Enabled expression need no checking.
			if (Enabled.IsNullOrWhiteSpace())
				return;

			if (RecordType == null)
			{
				CheckHelper(args);
			}
			else
			{
				// A set RecordType makes Enabled be checked inside that record scope; an
				// undeclared record type is reported and the expression is not checked at all.
				var recordScope = args.FieldDefinitions.GetRecordType(RecordType);

				if (recordScope == null)
				{
					var cr = $"The form document '{Title}' refers to a RecordType '{RecordType}' that is not declared.";
					args.Errors.Add(new CheckError(cr));
				}
				else
					args.CheckInRecordScope(CheckHelper, recordScope);
			}
		}

		private void CheckHelper(CheckArgs args)
		{
			var errors = new List<string>();

			// The scope name list is empty outside a record scope, else holds just the current
			// record's name. Errors are collected as strings and then wrapped as check errors.
			args.VarUtil.CheckTaskManagementExpression(Enabled, CheckVarArgs.StandardVarNamer, "bool", "Document.Enabled for '" + Title + "'", args.RecordTypes, args.Variables, args.Variants?.DynamicIdentifiers, args.GuideKey, args.FieldDefinitions, args.RecordScope?.Name == null ? new List<string>() : new List<string> { args.RecordScope.Name }, errors);

			args.Errors.AddRange(errors.Select(msg => new CheckError(msg)));
		}

		public IEnumerable<Tuple<IEnumerable<RecordTypeDefinition>, string>> GetDisplayVarReferences(GetDisplayVarReferencesArgs args)
		{
			var result = Enumerable.Empty<Tuple<IEnumerable<RecordTypeDefinition>, string>>();

			// Only Enabled is a display reference; an empty but non-null Enabled is still returned
			// here although Check skips it.
			if (this.Enabled != null)
			{
				var nArgs = args;
				
				// The record type is pushed onto a copy of the args so the scope applies only to
				// this document.
				if (this.RecordType != null)
					nArgs = nArgs.PushRecordTypeName(this.RecordType);

				result = result.Append(nArgs.CreateDisplayPair(this.Enabled));
			}

			return result;
		}
		#endregion properties
	}

	/// <summary>
	/// A definition of a set of forms.
	/// </summary>
	[XmlRoot("TaskForms", Namespace = "http://privavia.com/taskguide/forms/schema/2011/07/01")]
	public class FormsDefinition
	{
		#region properties

		/// <summary>
		/// Returns or sets the list of forms.
		/// </summary>
		[XmlArray("Forms")]
		[XmlArrayItem("Form")]
		public List<FormDefinition> Forms { get; set; }

		public IEnumerable<Tuple<IEnumerable<RecordTypeDefinition>, string>> GetDisplayVarReferences(GetDisplayVarReferencesArgs args)
		{
			return this.Forms?.SelectMany(d => d.GetDisplayVarReferences(args)) ?? Enumerable.Empty<Tuple<IEnumerable<RecordTypeDefinition>, string>>();
		}

		/// <summary>
		/// Returns the Forms Key Definitions.
		/// </summary>
		public IEnumerable<string> GetKeys()
		{
			return Forms?.Select(f => f.Key) ?? Enumerable.Empty<string>();
		}

		/// <summary>
		/// Determines whether the set contains a form with a specific Key.
		/// </summary>
		/// <param name="key">Key of the form to locate.</param>
		/// <returns>true if the set contains a element that has the specified key; otherwise, false.</returns>
		public bool ContainsKey(string key)
		{
			// Keys are compared by ordinal equality; with duplicates, GetForm returns the first
			// match.
			return Forms?.Any(f => f.Key == key) ?? false;
		}

		/// <summary>
		/// Returns the form with a specific Key.
		/// </summary>
		/// <param name="key">Key of the form to locate.</param>
		/// <param name="throwOnMissing">Determines whether an exception is thrown if the form could not be found.</param>
		/// <returns>The form with a specific key.</returns>
		public FormDefinition GetForm(string key, bool throwOnMissing = false)
		{
			// With throwOnMissing false a missing key, or a null Forms list, yields null rather
			// than an error.
			var form = Forms?.FirstOrDefault(f => f.Key == key);

			if (form == null && throwOnMissing)
			{
				throw new ErrorHandling.MissingResourceException($"Could not find form '{key}'.");
			}

			return form;
		}

		/// <summary>
		/// Returns the forms with a set of keys.
		/// </summary>
		/// <param name="keys">Keys of the forms to locate.</param>
		/// <returns>The forms with a set of keys.</returns>
		public IEnumerable<FormDefinition> GetForms(HashSet<string> keys)
		{
			// Forms whose key appears in keys are returned in list order, duplicates included;
			// keys must not be null.
			return Forms?.Where(f => keys.Contains(f.Key)) ?? Enumerable.Empty<FormDefinition>();
		}
		#endregion properties
	}
}
