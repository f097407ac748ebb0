/*
 * Describes the type of a rule expression by a TypeId kind, with subclasses such as LambdaType
 * adding detail. Shared static instances cover the common kinds, and ToString turns a kind into a
 * display name. Equals and GetHashCode both look only at BaseType, so types of one kind match in
 * hash-based collections.
 */
using PrivaVia.F2.UIRules.Utility.Calculation.Types.Interfaces;
using System;
using System.Collections.Generic;

namespace PrivaVia.F2.UIRules.Utility.Types
{
    public class ExpressionType
    {
        /// <summary>
        /// Members take implicit integer values from their order, with Bool as 0, so inserting a
        /// member mid-list shifts the number of every later member.
        /// </summary>
        public enum TypeId
        {
            Bool,
            Integer,
            Double,
            Decimal,
            Date,
            String,
            Text,
            PhoneNumber,
            EMail,
            Document,
            Enumeration,
            EnumerationType,
            Set,
            Record,
            List,
            Method,
            Lambda,
            TimeSpan,
            Class,
            Reference,
            Type,
            ScriptType,
            Unknown,
            And
        }

        /// <summary>
        /// These are shared single instances. Equality compares only BaseType, so
        /// ExpressionType.Equals treats a record or list as equal to any other of the same base
        /// kind.
        /// </summary>
        public static readonly ExpressionType UnknownType = new ExpressionType(TypeId.Unknown);
        public static readonly ExpressionType BoolType = new ExpressionType(TypeId.Bool);
        public static readonly ExpressionType IntegerType = new ExpressionType(TypeId.Integer);
        public static readonly ExpressionType DecimalType = new ExpressionType(TypeId.Decimal);
        public static readonly ExpressionType DoubleType = new ExpressionType(TypeId.Double);
        public static readonly ExpressionType StringType = new ExpressionType(TypeId.String);
        public static readonly ExpressionType TextType = new ExpressionType(TypeId.Text);
        public static readonly ExpressionType PhoneNumberType = new ExpressionType(TypeId.PhoneNumber);
        public static readonly ExpressionType EMailType = new ExpressionType(TypeId.EMail);
        public static readonly ExpressionType DateType = new ExpressionType(TypeId.Date);
        public static readonly ExpressionType TimeSpanType = new ExpressionType(TypeId.TimeSpan);
        public static readonly ExpressionType ClassType = new ExpressionType(TypeId.Class);
        public static readonly ExpressionType TypeType = new ExpressionType(TypeId.Type);
        public static readonly ExpressionType SetType = new ExpressionType(TypeId.Set);
        public static readonly ExpressionType DocumentType = new DocumentType();
        /// <summary>
        /// Static initializers run in textual order, so this must stay below UnknownType; placed
        /// above it, the return type would still be null and the constructor's not-null check would
        /// throw.
        /// </summary>
        public static readonly LambdaType LambdaType = new LambdaType(new ExpressionType[] { }, UnknownType);

        /// <summary>
        /// The protected setter lets subclasses change the kind after the base constructor has set
        /// it.
        /// </summary>
        public TypeId BaseType { get; protected set; }

        public ExpressionType(TypeId baseType)
        {
            BaseType = baseType;
        }

        public virtual string TypeName()
        {
            return ToString();
        }

        public override string ToString()
        {
            // A type that implements IType takes its display name from that interface.
            if (this is IType type)
                return type.Name;
            // For example, Integer shows as "Int", while Text falls through to the enum name
            // "Text".
            switch (BaseType)
            {
                case TypeId.Integer:
                    return "Int";
                case TypeId.ScriptType:
                    // A ScriptType reports its CLR class name.
                    return GetType().Name;
            }
            return BaseType.ToString();
        }

        public override bool Equals(object obj)
        {
            // Comparing with null or with a non-ExpressionType gives false.
            return BaseType == (obj as ExpressionType)?.BaseType;
        }

        /// <summary>
        /// Hashing on BaseType alone agrees with Equals, and also with LambdaType's stricter
        /// Equals, since equal lambdas share the Lambda kind.
        /// </summary>
        public override int GetHashCode() => BaseType.GetHashCode();
    }
}
