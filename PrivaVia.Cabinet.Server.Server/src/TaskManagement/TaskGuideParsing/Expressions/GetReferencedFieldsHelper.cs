/*
 * Finds which data fields a set of expressions reads and adds them to the caller's set. Each
 * expression's identifiers are extracted using the case references of the data source's record
 * type. Each direct identifier is then mapped either to the data source's list, when it is a
 * record member, or to a global data field.
 */
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Definitions;
using PrivaVia.ErrorHandling;
using PrivaVia.F2.UIRules.Utility;
using PrivaVia.Product.F2.Common.TaskManagement;
using PrivaVia.Product.F2.Common.TaskManagement.Fields;
using PrivaVia.Product.F2.Common.TaskManagement.Layout;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Expressions;

public static class GetReferencedFieldsHelper
{
	public static void GetReferencedFields(string expr, ITaskGuideEnvironment env, DataSourceDefinition dataSource, VarUtil varUtil, HashSet<FieldReference> fields)
	{
		GetReferencedFields([expr], env, dataSource, varUtil, fields);
	}

	public static void GetReferencedFields(IEnumerable<string> expressions, ITaskGuideEnvironment env, DataSourceDefinition dataSource, VarUtil varUtil, HashSet<FieldReference> fields, bool throwOnExprError = false)
	{
		// Without a data source the member list is empty, so every direct identifier becomes a
		// global data field.
		var memberList = dataSource != null ? dataSource.GetRecordMemberNames(env) : new HashSet<string>();

		var dataSourceListName = dataSource?.GetDataSourceListName(env);

		foreach (var expr in expressions)
		{
			if (expr == null) continue;
			var exprFields = new HashSet<IdentifierReference>();
			try
			{
				varUtil.GetIdentifiersFromExpression(expr, exprFields, env.GetCaseReferences(dataSource?.RecordType?.Name));
			}
			catch(PrivaVia.F2.UIRules.Utility.EvaluationException ex)
			{
				// By default, extraction failures are ignored. With throwOnExprError, an
				// EvaluationException becomes a ValidationException and any other exception
				// propagates.
				if(throwOnExprError)
					throw new ValidationException("Failed to calculate referenced fields: " + ex.Message);
			}
			catch(Exception)when(!throwOnExprError) { }

            foreach (var exprField in exprFields)
			{
				if (exprField.Type == InfoFieldDefinition.ReferenceType.Direct)
				{
					// Example: with members {Amount}, list name Orders, and direct identifiers
					// Amount and Limit, this adds ListField Orders and GlobalDataField Limit. A
					// member found with no list name adds nothing.
					if (memberList.Contains(exprField.Name))
					{
						if(!String.IsNullOrEmpty(dataSourceListName))
							fields.Add(new FieldReference(dataSourceListName, FieldReference.ReferenceType.ListField));
					}
					else
						fields.Add(new FieldReference(exprField.Name, FieldReference.ReferenceType.GlobalDataField));
				}
			}
		}
	}
}
