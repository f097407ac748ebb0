/*
 * Builds the arguments for checking a layout from the general check arguments of a task guide. The
 * check delegates, field definitions, guide key and localizer come from args. The caller supplies
 * the context flags, a description, and the error list that the layout check writes into.
 */
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideValidating;
using PrivaVia.F2.UIRules.Utility;
using PrivaVia.Linq;
using PrivaVia.Product.F2.Common.TaskManagement;
using PrivaVia.Product.F2.Common.TaskManagement.Fields;
using PrivaVia.Product.F2.Common.TaskManagement.Layout;
using PrivaVia.Product.F2.Common.TaskManagement.Utility;
using System.Collections.Generic;
using ILayoutAction = PrivaVia.Product.F2.Common.TaskManagement.Layout.ILayoutAction;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Helpers;

public static class CheckHelper
{

	public static CheckLayoutArgs CreateCheckLayoutArgs(CheckArgs args, bool isReadOnlyContext, bool isInTask, string contextDescription, List<string> errors)
	{
		return new CheckLayoutArgs()
		{
			CheckVar = args.VarUtil.CreateCheckVarDelegate(args),
			CheckExpression = args.VarUtil.CreateCheckExpressionDelegate(args),
			InfoFields = args.FieldDefinitions,
			ReferenceTypes = TaskManagementReferenceTypes.CaseOnly,
			Actions = Enumerable.Empty<ILayoutAction>()
				.ConcatDefaultEmpty(args.GlobalActions)
				.ConcatDefaultEmpty(args.RecordTypes?.GetActions()),
			IsReadOnlyContext = isReadOnlyContext,
			IsInTask = isInTask,
			ContextDescription = contextDescription,
			Errors = errors,
			GuideKey = args.GuideKey,
			Localize = args.Localize,
			ThrowOnMissingLocalization = AppSettings.TaskGuideParsingAppSettings.ShouldThrowOnMissingLocalization
		};
	}
}
