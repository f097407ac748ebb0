/*
 * Type definition for "ProgressCode". Its Code and Title members are typed as strings, and any
 * other name is unknown. CodeString and TitleString are also the keys of
 * F2CaseProgressCodeReferenceType values, so both sides share these names.
 */
using PrivaVia.F2.UIRules.Utility.Types;
using System;
using System.Linq;

namespace PrivaVia.Product.F2.Common.TaskManagement.Utility
{
    public class ProgressCodeReferenceTypeDefinition : IReferenceTypeDefinition
    {
        public string Name => "ProgressCode";

        public static string CodeString => "Code";
        public static string TitleString => "Title";

        public bool AreEqual(object left, object right)
        {
            return true;
        }

        /// <summary>
        /// Builds a new two-element array on each call and compares names exactly and
        /// case-sensitively.
        /// </summary>
        private bool isMember(string id) => new string[] { CodeString, TitleString }.Contains(id);

        public object Coerce(string identifierName, object value, bool silent)
        {
            throw new NotImplementedException();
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
