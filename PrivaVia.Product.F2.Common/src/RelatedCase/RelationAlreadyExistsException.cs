/*
 * Exception that carries two case ids and a relation type, for reporting a conflict with a
 * relation between those cases. It is a ValidationException, so it travels as a validation error.
 */
using System;
using System.Runtime.Serialization;
using PrivaVia.ErrorHandling;

namespace PrivaVia.Product.F2.Common.RelatedCase
{
    [Serializable]
    public class RelationAlreadyExistsException : ValidationException
    {
        public long ExistingCaseId { get; protected set; }
        public long ExistingRelatedCaseId { get; protected set; }
        public RelatedCaseDTO.RelationType ExistingRelation { get; protected set; }

        public RelationAlreadyExistsException()
            : base()
        {

        }

        public RelationAlreadyExistsException(string msg)
            : base(msg)
        {

        }

        /// <summary>
        /// Deserialization restores only base state here; the three Existing properties keep their
        /// default values.
        /// </summary>
        protected RelationAlreadyExistsException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {

        }

        /// <summary>
        /// Only this constructor sets the Existing properties. The other constructors leave them at
        /// zero and the enum's default.
        /// </summary>
        public RelationAlreadyExistsException(long existingCaseId, long existingRelatedCaseId, RelatedCaseDTO.RelationType existingRelation, string msg)
            : base(msg)
        {
            ExistingCaseId = existingCaseId;
            ExistingRelatedCaseId = existingRelatedCaseId;
            ExistingRelation = existingRelation;
        }
    }
}
