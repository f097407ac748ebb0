/*
 * Wraps a document's node id, title and file extension as a script value, whose members scripts
 * read by name through a getter table built once per instance.
 */
using System.Collections.Generic;
using PrivaVia.Cabinet.Server.Scripting.F2Script.Values.General;
using PrivaVia.F2.UIRules.TaskManagement.F2Script.Types;
using PrivaVia.F2.UIRules.Utility.Calculation.Types.Interfaces;
using PrivaVia.F2.UIRules.Utility.Calculation.Values.Interfaces;
using PrivaVia.F2.UIRules.Utility.Types;
using PrivaVia.Product.F2.Common;

namespace PrivaVia.Cabinet.Server.Scripting.F2Script.Values;

public class F2ScriptDocumentReference
	: IValueMemberAccess
{
	public F2ScriptDocumentReferenceType Type => F2ScriptTypes.DocumentReference;
	ExpressionType IValue.Type => Type;
	ITypeMemberAccess IValueMemberAccess.Type => Type;

	public long NodeId { get; }
	public string Title { get; }
	public string FileExtension { get; }

	private IReadOnlyDictionary<string, Member> Members { get; }

	/// <summary>
	/// The three values are read from the document only here, so the getter table below returns
	/// what the document held when this value was made.
	/// </summary>
	private F2ScriptDocumentReference(Document d)
	{
		NodeId = d.NodeId;
		Title = d.Title;
		FileExtension = d.FileExtension;

		Members = new Dictionary<string, Member>
		{
			["NodeId"] = Member.Get(() => NodeId),
			["Title"] = Member.Get(() => Title),
			["FileExtension"] = Member.Get(() => FileExtension)
		};
	}

	/// <summary>
	/// Lookup uses the default ordinal, case-sensitive comparer: "Title" resolves, "title" throws
	/// KeyNotFoundException.
	/// </summary>
	public object AccessMember(string member) => Members[member].Getter();

	public static F2ScriptDocumentReference OfDocument(Document d)
	{
		return new F2ScriptDocumentReference(d);
	}
}
