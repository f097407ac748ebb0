using System.Collections.Generic;
using PrivaVia.F2.UIRules.Utility.Types;

namespace PrivaVia.Product.F2.Common.TaskManagement.Utility;

/// <summary>
/// The type of "Forms": each form key of the guide is a string member holding that key.
/// </summary>
public class FormContainerReferenceTypeDefinition : IReferenceTypeDefinition
{
    private readonly HashSet<string> _keys;

    public FormContainerReferenceTypeDefinition(IEnumerable<string> keys)
    {
        _keys = new HashSet<string>(keys);
    }

    public string Name => "Forms";

    public bool HasMemberInfo(string identifierName, IReferenceTypeEnvironment env) => _keys.Contains(identifierName);

    public ExpressionType GetMemberInfo(string identifierName, IReferenceTypeEnvironment env) => _keys.Contains(identifierName) ? ExpressionType.StringType : ExpressionType.UnknownType;

    public object Coerce(string identifierName, object value, bool silent) => value;

    public bool AreEqual(object left, object right) => Equals(left, right);
}
