/*
 * Holds a lightweight, protobuf-serializable view of a case that maps onto the "F2Case" relation,
 * with its title and closing details inherited from a base mapped onto "EsdhCaseBase". Access
 * flags and the closer's name are filled by SQL on the server side rather than stored columns.
 * Instances can be built from ids, from an F2Case or from another SimpleCase. Equality and hashing
 * drive how collection views and autocompleters recognise the same case, and SearchText supplies
 * the title as the text to match against.
 */
using ProtoBuf;
using System;
using PrivaVia.Database.Generic;
using PrivaVia.F2;
using PrivaVia.Utility;

namespace PrivaVia.Product.F2.Common
{
	[ProtoContract, Relation("F2Case", BaseTypeRelationColumn = "nodeId")]
	[Serializable]
	public class SimpleCase : SimpleCaseBase, ICollectionViewItemIdentifier, PrivaVia.Modelling.IAutocompleterModel
    {
        /// <summary>
        /// Maps to the NodeId column, so it is the same key the base node uses; it is null for a
        /// case that has only a number.
        /// </summary>
        [ProtoMember(1), Mapping(ColumnName = "NodeId")]
        public long? F2CaseId { get; set; }
        [ProtoMember(2)]
        public string F2CaseNumber { get; set; }
        /// <summary>
        /// The suggestion fields are marked NonSerialized, so they are not carried by binary
        /// serialization.
        /// </summary>
        [NonSerialized]
        public bool IsSuggestion;
        [NonSerialized]
		public int SuggestionTimesUsed = 0;
        [NonSerialized]
        public DateTime? SuggestionLastTimeUsed = null;
        [NonSerialized]
        public int SuggestionCorrespondanceTimesUsed = 0;
        [NonSerialized]
        public DateTime? SuggestionCorrespondanceLastTimeUsed = null;
        #region Server side query fields
        [ProtoMember(3), Mapping(Field.Derived,Sql= "select [Read] from AccessRights(F2Case.NodeId, @staffid)")]
		public bool AccessToCase { get; set; }
        /// <summary>
        /// True whenever at least one NodeAccess row exists for the case's node.
        /// </summary>
        [ProtoMember(4), Mapping(Field.Derived, Sql = "SELECT TOP 1 1 FROM NodeAccess WHERE NodeAccess.nodeid = F2Case.NodeId")]
		public bool HasAccessRestriction { get; set; }
        /// <summary>
        /// True when any PublicDisclosure row points at this case; IgnoreForUpdate keeps it out of
        /// writes.
        /// </summary>
        [ProtoMember(5), Mapping(Field.Derived, Sql = "select TOP 1 1 from PublicDisclosure where Case_NodeId = F2Case.NodeId", IgnoreForUpdate = true)]
		public bool HasPublicDisclosure { get; set; }
		/// <summary>
		/// Defined and Undefined are not mapped to the database, but Equals compares both, so two
		/// cases that differ only in these flags are not equal.
		/// </summary>
		[Mapping(Field.Ignored)]
		public bool Undefined { get; set; }
        [Mapping(Field.Ignored)]
        public bool Defined { get; set; }
        #endregion

        public SimpleCase()
        {
        }

        /// <summary>
        /// NodeId is only assigned when an id is given; otherwise it keeps its default.
        /// </summary>
        public SimpleCase(long? f2CaseId, string f2CaseNumber, string f2CaseTitle)
        {
            this.F2CaseId = f2CaseId;
            this.F2CaseNumber = f2CaseNumber;
            this.F2CaseTitle = f2CaseTitle;
            if (f2CaseId.HasValue) NodeId = f2CaseId.Value;
        }

        /// <summary>
        /// AccessToCase is set to true here instead of being queried, so a case built from a full
        /// F2Case is treated as readable.
        /// </summary>
        public SimpleCase(F2Case f2case)
        {
            this.F2CaseId = f2case.NodeId;
            this.NodeId = f2case.NodeId;
            this.F2CaseNumber = f2case.F2CaseNumber;
            this.F2CaseTitle = f2case.Title;
            this.ClosedByuserName = f2case.ClosedByuserName;
            this.ClosedDate = f2case.ClosedDate;
            this.HasAccessRestriction = f2case.HasAccessRestriction;
            this.HasPublicDisclosure = f2case.HasPublicDisclosure;
            this.AccessToCase = true;
        }

        /// <summary>
        /// Both ids are taken from the source's NodeId; the suggestion fields and the
        /// Defined/Undefined flags start at their defaults.
        /// </summary>
        public SimpleCase(SimpleCase simpleCase)
        {
            this.F2CaseId = simpleCase.NodeId;
            this.NodeId = simpleCase.NodeId;
            this.F2CaseNumber = simpleCase.F2CaseNumber;
            this.F2CaseTitle = simpleCase.F2CaseTitle;
            this.ClosedByuserName = simpleCase.ClosedByuserName;
            this.ClosedDate = simpleCase.ClosedDate;
            this.HasAccessRestriction = simpleCase.HasAccessRestriction;
            this.HasPublicDisclosure = simpleCase.HasPublicDisclosure;
            this.AccessToCase = simpleCase.AccessToCase;
        }

        /// <summary>
        /// Once the Defined and Undefined flags match, two cases are equal by id when both have
        /// one, otherwise by case number. For example, {id null, "A-17"} equals {id 5, "A-17"},
        /// while {id 5} and {id 6} differ whatever their numbers.
        /// </summary>
        public override bool Equals(object obj)
        {
			SimpleCase simpleCase = obj as SimpleCase;
			if (simpleCase != null)
			{
				if (simpleCase.Defined != this.Defined) return false;
				if (simpleCase.Undefined != this.Undefined) return false;
				if (simpleCase.F2CaseId == null || this.F2CaseId == null)
				{
					if (simpleCase.F2CaseNumber == this.F2CaseNumber) return true;
				}
				else if (simpleCase.F2CaseId == this.F2CaseId) return true;
			}
			return false;
        }

        public override int GetHashCode()
        {
            // Hashes the case number's text, as Equals matches on the case number when either side
            // has no id; a null case number hashes the same as the empty string.
            return string.Format("{0}", this.F2CaseNumber).GetHashCode();
        }
		#region ICollectionViewItemIdentifier Members
		/// <summary>
		/// The identifier is the hash code, so it follows the case number.
		/// </summary>
		public int GetIdentifier()
		{
			return GetHashCode();
		}
		public bool AreEqual(ICollectionViewItemIdentifier obj)
		{
			return this.Equals(obj);
		}
		#endregion

        [Mapping(Field.Ignored)]
        public string SearchText { get { return F2CaseTitle; } }
        /// <summary>
        /// Only NodeId is reset; F2CaseId keeps its value.
        /// </summary>
        public void CleanInstance()
        {
            this.NodeId = 0;
        }
    }


	[ProtoContract, Relation("EsdhCaseBase", BaseTypeRelationColumn = "nodeId")]
	[Serializable]
	public class SimpleCaseBase : NodeBase
	{
		public SimpleCaseBase()
		{
		}

		[ProtoMember(1), Mapping(ColumnName = "Title")]
		public string F2CaseTitle { get; set; }

		/// <summary>
		/// Looks up the closing user's docTitle, and yields an empty string when no user matches.
		/// </summary>
		[UIName("Closed By"), ProtoMember(2)]
		[Mapping(Field.Derived, Sql = "isnull((select docTitle from [user] where userId=ClosedBy), '')")]
		public string ClosedByuserName
		{
			get
			{
				return this._ClosedByuserName;
			}
			set
			{
				this._ClosedByuserName = value;
			}
		}

		[UIName("Closed Date"), ProtoMember(3)]
		public DateTime? ClosedDate
		{
			get
			{
				return this._ClosedDate;
			}
			set
			{
				this._ClosedDate = value;
			}
		}

		string _ClosedByuserName;
		DateTime? _ClosedDate;

		/// <summary>
		/// Fixed to EsdhCase and not mapped, so the node type is never read from the row.
		/// </summary>
		[Mapping(Field.Ignored)]
		public override NodeTypes NodeType
		{
			get
			{
				return NodeTypes.EsdhCase;
			}
		}
	}

}
