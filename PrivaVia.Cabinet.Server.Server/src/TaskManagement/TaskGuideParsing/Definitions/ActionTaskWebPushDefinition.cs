using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using PrivaVia.Cabinet.Server.Server.TaskManagement.Helpers;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideValidating;
using PrivaVia.Linq;
using PrivaVia.Product.F2.Common.TaskManagement;
using PrivaVia.Product.F2.Common.TaskManagement.Fields;
using PrivaVia.Product.F2.Common.TaskManagement.Layout;
using PrivaVia.Utility;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Definitions
{
	/// <summary>
	/// A web push defined on an action task. Check reports configuration errors, and CreateAction
	/// turns the definition into a runtime WebPushAction.
	/// </summary>
	public class ActionTaskWebPushDefinition : ActionTaskBaseActionDefinition, IHaveItemActions
	{
		/// <summary> The key by which the callbacks will refer to this web push. </summary>
		[XmlAttribute("Key")]
		public String Key { get; set; }

		/// <summary> Arbitrary string which will be passed back in callback URLs. Use to differentiate between taps on the same web push in the same process. </summary>
		[XmlAttribute]
		public String? Extra { get; set; }

		[XmlAttribute]
		public WebPushTaskDefinition.Action.WebPushMode Mode { get; set; }

		/// <summary> The URL to open (POST to) when the user activates the web push. </summary>
		[XmlElement("Url")]
		public String Url { get; set; }

		/// <summary> The shared secret between F2/GO/etc and the callback handler. </summary>
		[XmlElement("Secret")]
		public String? Secret { get; set; }

		/// <summary> Inputs for the web push. Which record information cabinet will include when making the web push callback. </summary>
		[XmlArray("Inputs")]
		[XmlArrayItem("Input")]
		public ExternalRequestInputDefinition[]? Inputs { get; set; }

		/// <summary> Outputs for the web push. Fields to be updated on the current record with values from the web push response. </summary>
		[XmlArray("Outputs")]
		[XmlArrayItem("Output")]
		public ExternalRequestOutputDefinition[]? Outputs { get; set; }

		[XmlArray("RelatedItemActions")]
		[XmlArrayItem("RelatedItemAction")]
		public List<RelatedItemActionDefinition>? RelatedItemActions { get; set; }

		[XmlElement("CaseAction")]
		public CaseActionDefinition? CaseAction { get; set; }

		[XmlIgnore]
		public List<CaseActionDefinition>? CaseActions => null;

		[XmlElement("JwtAuthorization")]
		public JwtAuthorizationDefinition? JwtAuthorization { get; set; }

		public override BaseAction CreateAction(ITaskGuideEnvironment env, String recordType, Boolean globalAction)
		{
			TaskGuideDefinition guideDefinition = env.Guide;

			var itemActions = new List<ItemAction>();

			// anything that explicitly creates an action that needs to be added to the global ItemActions
			if (globalAction)
			{
				// This is dereferenced without a null check, so a global web push must carry a
				// RelatedItemActions list, even an empty one.
				foreach (var itemActionDefinition in this.RelatedItemActions!)
				{
					var targetType = guideDefinition.GetActionTargetType(itemActionDefinition.ItemKey);
					// Each related item action is tagged with this web push's Key and with
					// ExecutedOn set to WebPushAction.
					itemActions.Add(new ItemAction(itemActionDefinition, targetType, ActionSourceType.TaskAction, this.Key) { ExecutedOn = ExecuteOnActions.WebPushAction });
				}
			}

			// When JwtAuthorization is present, its Secret takes precedence over the plain Secret
			// element.
			return new WebPushAction(key: Key,
									title: this.Title,
									visible: Visible,
									description: this.Description,
									extra: this.Extra,
									url: this.Url,
									secret: this.JwtAuthorization?.Secret ?? this.Secret,
									mode: this.Mode,
									inputs: this.Inputs,
									outputs: this.Outputs,
									receiver: JwtAuthorization?.Receiver,
									itemActions: itemActions,
									name: this.Name,
									validations: this.Validations,
									recordType: recordType,
									buttonText: this.ExecuteButton?.Text);
		}

		public override void Check(CheckArgs args)
		{
			// This label is passed to the nested checks so that their errors name the web push
			// they belong to.
			var where = "WebPush (Title='" + this.Title + "') in an Action task";

			base.Check(args);

			this.CaseAction?.Check(args, null, where);
			RelatedItemActionsHelper.CheckExecuteOnActions(this, args, where, false, false);

			// ExecuteOn is set after CaseAction.Check has run, so the check sees the value that
			// came from the XML.
			if (this.CaseAction != null)
			{
				this.CaseAction.ExecuteOn = ExecuteOnActions.WebPushAction;
			}

			// Check also dereferences RelatedItemActions without a null check.
			foreach (var raid in RelatedItemActions!)
			{
				raid.Check(args, this.Title, "RelatedItemActions in WebPush '" + this.Title + "'", true);
			}

			foreach (var input in this.Inputs ?? Array.Empty<ExternalRequestInputDefinition>())
				args.VarUtil.CheckInput(input, args, args.RecordScope?.Name, where);

			// Secret and JwtAuthorization together are reported as an error, because CreateAction
			// would silently drop Secret.
			if (this.Secret is not null && this.JwtAuthorization is not null)
				args.Errors.Add(new CheckError("Both the Secret element and the JwtAuthorization element is in use. Only one can be used at a time. Please use the JwtAuthorization element. In WebPushAction '{0}'", this.Title));

			if (!this.Outputs.IsNullOrEmpty())
			{
				foreach (var output in this.Outputs)
					if (!ValidateFieldNameFromScope(args, output.FieldName, args.RecordScope))
						args.Errors.Add(new CheckError($"WebPushAction '{Title}' has a defined 'Output' element that does not match a known field: '{output.FieldName}'"));

				// Each field that appears more than once is reported once. For example, outputs A,
				// A and A produce a single error for A.
				var duplicateFieldNames = this.Outputs.Select(o => o.FieldName).NonDistinctElements().Distinct();
				foreach (var fieldName in duplicateFieldNames)
					args.Errors.Add(new CheckError($"WebPushAction '{Title}' has multiple 'Output' elements that target the same field: '{fieldName}'"));

				// Outputs with an empty ServiceParameter are excluded, so several outputs may
				// leave it blank without being reported.
				var duplicateIndexes = this.Outputs.Select(o => o.ServiceParameter).WhereNot(fname => fname.IsNullOrEmpty()).NonDistinctElements();
				foreach (var index in duplicateIndexes.Distinct())
					args.Errors.Add(new CheckError($"WebPushAction '{Title}' has multiple 'Output' elements that reference the same field: '{index}'"));
			}
		}

		public override void LayoutCheck(CheckLayoutArgs args)
		{
			base.LayoutCheck(args);

			var haveItemType = LayoutActionRecordType != null;

			// Only non-Sync modes are checked. A list action, meaning one with a record type,
			// always fails, and an action outside a task fails as well.
			if (Mode != WebPushTaskDefinition.Action.WebPushMode.Sync)
			{
				var forType = haveItemType ? " for record type '" + LayoutActionRecordType + "'" : "";

				if (haveItemType)
					args.Errors.Add($"There is a reference to WebPush '{Name}'{forType} that uses Mode='{Mode}'. WebPush actions in lists must use Mode='{WebPushTaskDefinition.Action.WebPushMode.Sync}'.");
				else if (!args.IsInTask)
					args.Errors.Add($"There is a reference to WebPush '{Name}'{forType} that uses Mode='{Mode}'. WebPush actions that are not on a task must use Mode='{WebPushTaskDefinition.Action.WebPushMode.Sync}'.");
			}
		}

		public override IEnumerable<Tuple<IEnumerable<RecordTypeDefinition>?, string>> GetDisplayVarReferences(GetDisplayVarReferencesArgs args)
		{
			var output = base.GetDisplayVarReferences(args);

			foreach (var input in this.Inputs ?? Array.Empty<ExternalRequestInputDefinition>())
			{
				if (input.Expression != null)
				{
					output = output.Append(args.CreateDisplayPair(input.Expression));
				}
			}

			return output;
		}

		public override void GetUsedFieldsInExpressions(HashSet<IdentifierReference> fields, ITaskGuideEnvironment env)
		{
			base.GetUsedFieldsInExpressions(fields, env);

			// Outputs with no FieldName are skipped. A null Outputs array is treated as empty.
			foreach (var output in this.Outputs.DefaultEmpty().WhereNot(o => o.FieldName == null))
				fields.Add(new IdentifierReference(output.FieldName!));
		}

		#region PRIVATE METHODS
		/// <summary>Validate that the field name that was given exist withing the scope it is in </summary>
		/// <param name="fieldName">The field name that is to be validated</param>
		/// <param name="recordType">The record type within the validation scope</param>
		private bool ValidateFieldNameFromScope(CheckArgs args, string fieldName, RecordTypeDefinition recordType)
		{
			// A name counts as known if it is a member of the record type in scope or a field in
			// the global lookup. With no record scope, only the lookup is used.
			if (recordType is not null && recordType
				.Members
				.Any(m => m.Name == fieldName) || args.FieldDefinitions.FieldLookup.ContainsKey(fieldName))
				return true;

			return false;
		}
		#endregion
	}
}
