/*
 * Defines a persisted party reference mapped to the TaskGuidePartyReference relation, plus a set
 * wrapper that turns a null list into an empty one. A reference is built from a
 * PartyReferenceDefinition by taking the first non-null party key in a fixed order. The chosen
 * key's evaluation type and single value go into the Party1 fields, and the CVRCPR case can also
 * fill Party2 from CVRP. The organization number is recorded independently of which key was
 * chosen. RegisterForeignKeys ties the row to its owner by copying a correlation type and id onto
 * it.
 */
using System;
using System.Collections.Generic;
using PrivaVia.Cabinet.Server.Server.TaskManagement.Utility;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Definitions;
using PrivaVia.Database.Generic;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement
{
    public class TaskGuidePartyReferenceSet
    {
        public List<TaskGuidePartyReference> PartyReferences { get; set; }

        public TaskGuidePartyReferenceSet(List<TaskGuidePartyReference> references)
        {
            // A null argument becomes an empty list, so PartyReferences is not null after
            // construction. A list that is passed in is stored by reference.
            this.PartyReferences = references == null ? new List<TaskGuidePartyReference>() : references;
        }
    }

    [Relation("TaskGuidePartyReference")]
    public class TaskGuidePartyReference
    {
        /// <summary>
        /// The database assigns the value on insert as an auto-increment key; the protected setter
        /// keeps callers from setting it.
        /// </summary>
        [Mapping(PrimaryKeyAutoIncrement = true)]
        public long Id { get; protected set; }

        /// <summary>
        /// Together with CorrelationId, this is filled only by RegisterForeignKeys in the code
        /// shown, and it identifies the record that owns this reference.
        /// </summary>
        public string CorrelationType { get; set; }

        public long CorrelationId { get; set; }

        /// <summary>
        /// Records which branch of the definition constructor was taken.
        /// </summary>
        public TaskGuidePartyReferenceTypeEnum PartyReferenceType { get; set; }

        /// <summary>
        /// Each evaluation type says how the matching stored string is later turned into a value,
        /// for example by ExtractValue as an expression, merge text or a literal.
        /// </summary>
        public TaskGuidePartyReferenceEvaluationEnum Party1EvaluationType { get; set; }
        /// <summary>
        /// Party2 fields are filled only for CVRCPR with CVRP; otherwise they keep their defaults.
        /// </summary>
        public TaskGuidePartyReferenceEvaluationEnum Party2EvaluationType { get; set; }

        public string Party1Value { get; set; }
        public string Party2Value { get; set; }

        public TaskGuidePartyReferenceEvaluationEnum OrganizationNoEvaluationType { get; set; }
        public string OrganizationNo { get; set; }

        /// <summary>
        /// Leaves every property at its default value.
        /// </summary>
        public TaskGuidePartyReference()
        {
        }

        /// <summary>
        /// Keys are checked in the order PartyNo, Email, Login, CVRCPR, Phone, UserId,
        /// CasePartyItemKey, and only the first non-null one is used. For example, a definition
        /// carrying both Email and Phone yields an Email reference. When no key is set,
        /// NotImplementedException is thrown.
        /// </summary>
        public TaskGuidePartyReference(PartyReferenceDefinition definition)
        {
            if (definition.PartyNo != null)
            {
                this.PartyReferenceType = TaskGuidePartyReferenceTypeEnum.PartyNo;
                this.Party1EvaluationType = definition.PartyNo.GetEvaluationType();
                this.Party1Value = definition.PartyNo.GetSingleValue();
            }
            else if (definition.Email != null)
            {
                this.PartyReferenceType = TaskGuidePartyReferenceTypeEnum.Email;
                this.Party1EvaluationType = definition.Email.GetEvaluationType();
                this.Party1Value = definition.Email.GetSingleValue();
            }
            else if (definition.Login != null)
            {
                this.PartyReferenceType = TaskGuidePartyReferenceTypeEnum.Login;
                this.Party1EvaluationType = definition.Login.GetEvaluationType();
                this.Party1Value = definition.Login.GetSingleValue();
            }
            else if (definition.CVRCPR != null)
            {
                this.PartyReferenceType = TaskGuidePartyReferenceTypeEnum.CVRCPR;
                this.Party1EvaluationType = definition.CVRCPR.GetEvaluationType();
                this.Party1Value = definition.CVRCPR.GetSingleValue();
                // CVRP is read only in this branch. A CVRP value on a definition whose first key
                // is something else is ignored.
                if (definition.CVRP != null)
                {
                    this.Party2EvaluationType = definition.CVRP.GetEvaluationType();
                    this.Party2Value = definition.CVRP.GetSingleValue();
                }
            }
            else if (definition.Phone != null)
            {
                this.PartyReferenceType = TaskGuidePartyReferenceTypeEnum.Phone;
                this.Party1EvaluationType = definition.Phone.GetEvaluationType();
                this.Party1Value = definition.Phone.GetSingleValue();
            }
            else if (definition.UserId != null)
            {
                this.PartyReferenceType = TaskGuidePartyReferenceTypeEnum.UserId;
                this.Party1EvaluationType = definition.UserId.GetEvaluationType();
                this.Party1Value = definition.UserId.GetSingleValue();
            }
            else if (definition.CasePartyItemKey != null)
            {
                PartyReferenceType = TaskGuidePartyReferenceTypeEnum.CasePartyItemKey;
                Party1EvaluationType = definition.CasePartyItemKey.GetEvaluationType();
                Party1Value = definition.CasePartyItemKey.GetSingleValue();
            }
            else
            {
                throw new NotImplementedException("Cannot construct TaskGuidePartyReference from PartyReferenceDefinition: no known combination of party keys.");
            }

            // Applies whatever party key was chosen. When the definition has no organization
            // number, both organization fields keep their defaults.
            if (definition.OrganizationNo != null)
            {
                this.OrganizationNoEvaluationType = definition.OrganizationNo.GetEvaluationType();
                this.OrganizationNo = definition.OrganizationNo.GetSingleValue();
            }
        }

        /// <summary>
        /// Copies the correlation's Type and ID onto this row.
        /// </summary>
        public void RegisterForeignKeys(PrivaVia.Utility.CorrelationId reference)
        {
            this.CorrelationType = reference.Type;
            this.CorrelationId = reference.ID;
        }
    }
}
