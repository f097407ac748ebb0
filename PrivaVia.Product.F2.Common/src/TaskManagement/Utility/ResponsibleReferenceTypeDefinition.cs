/*
 * Type definition for "Responsible" with string members Name and Unit. Names must match exactly
 * and case-sensitively, and anything else gets UnknownType. AreEqual reports any two values as
 * equal.
 */
using PrivaVia.F2.UIRules.Utility.Types;
using System;

namespace PrivaVia.Product.F2.Common.TaskManagement.Utility
{
    public class ResponsibleReferenceTypeDefinition : IReferenceTypeDefinition
    {
        public string Name => "Responsible";

        public bool AreEqual(object left, object right)
        {
            return true;
        }

        private bool isMember(string id) => id == "Name" || id == "Unit";

        public object Coerce(string identifierName, object value, bool silent)
        {
            throw new System.NotImplementedException();
        }

        public ExpressionType GetMemberInfo(string identifierName, IReferenceTypeEnvironment env)
        {
            if (isMember(identifierName))
                return ExpressionType.StringType;

            return ExpressionType.UnknownType;
        }

        public bool HasMemberInfo(string identifierName, IReferenceTypeEnvironment env)
        {
            return isMember(identifierName);
        }
    }
}
