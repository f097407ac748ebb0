using System;
using System.Linq;
using System.Collections.Generic;
using PrivaVia.DBAppSettings;
using PrivaVia.Utility;

namespace PrivaVia.Product.F2.Common
{
    /// <summary>
    /// Denne klassen skal brukes for å representere data som returneres fra
    /// database rutinen eller t.ex. WcfApi.NodeSupport.GetNodeAccess(Int64, Boolean)
    /// Disse dataene skal ikke lagres til databasen.
    /// 
    /// Klassen skal IKKKE lages via en databaserutine (CreateNode) i applikasjons databasen
    /// </summary>
    [Serializable]
    public class NodeAccess : IEquatable<NodeAccess>
    {
        /// <summary>
        /// Entries with no NodeId are equal only to themselves, so two unsaved entries for the same
        /// group never match.
        /// </summary>
        public enum AccessDimensions
        { DMSAccess, DossierAccessType, Cases }

        public long? NodeId { get; set; }
        public int? StaffId { get; set; }
        public int? GroupId { get; set; }
        public string EmployeeName { get; set; }
        public string GroupName { get; set; }
        public string Description { get; set; }
        public bool? Read { get; set; }
        public bool? Write { get; set; }
        public bool? Admin { get; set; }
        public bool? Automatic { get; set; }

        public NodeAccess()
        {
            // Eksplisitt parameterløs konstruktør for serialisering
        }

        public NodeAccess(long? nodeId, int? staffId, int? groupId, string employeeName, string groupName, string description,
            bool? read, bool? write, bool? admin, bool? automatic)
        {
            NodeId = nodeId;
            StaffId = staffId;
            GroupId = groupId;
            EmployeeName = employeeName;
            GroupName = groupName;
            Description = description;
            Read = read;
            Write = write;
            Admin = admin;
            Automatic = automatic;
        }

        /// <summary>
        /// The group name wins, and the employee name is used only when GroupName is null or empty.
        /// </summary>
        public string DisplayTitle => string.IsNullOrEmpty(GroupName) ? EmployeeName : GroupName;

        #region Equals og GetHashCode

        public bool Equals(NodeAccess other)
        {
            if (other == null)
                return false;

            if (ReferenceEquals(this, other))
                return true;

            return IsSameGroupOrEmployeeOnSameNodeWithSameAccess(other);
        }

        public override bool Equals(object obj) => Equals(obj as NodeAccess);

        /// <summary>
        /// Only NodeId is hashed. Equals requires the same NodeId, so entries that compare equal
        /// always share a hash.
        /// </summary>
        public override int GetHashCode() => NodeId.HasValue ? NodeId.GetHashCode() : 0;

        /// <summary>
        /// Matches entries for the same group or employee and ignores NodeId and every access flag.
        /// </summary>
        public class SameGroupOrEmployeeRegardlessOfNodeComparer : GenericEqualityComparer<NodeAccess>
        {
            public SameGroupOrEmployeeRegardlessOfNodeComparer()
                : base(IsSameGroupOrEmployeeRegardlessOfNode)
            { }
        }

        #endregion Equals og GetHashCode

        #region Equalsmetoder

        /// <summary>
        /// For single NodeAccess
        /// </summary>
        public static bool IsSameGroupRegardlessOfNode(NodeAccess na1, NodeAccess na2)
        {
            if (na1 == null || na2 == null)
                return false;

            // Entries without a GroupId never count as the same group, even when both GroupIds are
            // null.
            if (!na1.GroupId.HasValue)
                return false;

            return na1.GroupId == na2.GroupId;
        }

        /// <summary>
        /// For single NodeAccess
        /// </summary>
        public bool IsSameGroupRegardlessOfNode(NodeAccess other) => IsSameGroupRegardlessOfNode(this, other);

        /// <summary>
        /// For single NodeAccess
        /// </summary>
        public static bool IsSameEmployeeRegardlessOfNode(NodeAccess na1, NodeAccess na2)
        {
            if (na1 == null || na2 == null)
                return false;

            // Entries without a StaffId never count as the same employee, even when both StaffIds
            // are null.
            if (!na1.StaffId.HasValue)
                return false;

            return na1.StaffId == na2.StaffId;
        }

        /// <summary>
        /// For single NodeAccess
        /// </summary>
        public bool IsSameEmployeeRegardlessOfNode(NodeAccess other) => IsSameEmployeeRegardlessOfNode(this, other);

        /// <summary>
        /// For single NodeAccess
        /// </summary>
        public bool IsOnSameNode(NodeAccess other)
        {
            if (other == null)
                return false;

            if (!NodeId.HasValue) // Den kan ikke være null
                return false;

            return NodeId == other.NodeId;
        }

        /// <summary>
        /// For single NodeAccess
        /// </summary>
        public bool IsSameGroupOrEmployeeRegardlessOfNode(NodeAccess other) =>
            IsSameGroupRegardlessOfNode(other) || IsSameEmployeeRegardlessOfNode(other);

        /// <summary>
        /// For single NodeAccess
        /// </summary>
        public bool IsSameGroupOrEmployeeRegardlessOfNodeWithSameAccess(NodeAccess other)
        {
            // Null GroupId or StaffId on both sides counts as equal here. NodeId, Read, Admin and
            // Automatic are not compared.
            if (other == null)
                return false;

            return GroupId == other.GroupId && StaffId == other.StaffId && Write == other.Write;
        }

        /// <summary>
        /// For single NodeAccess
        /// </summary>
        public bool IsSameGroupOrEmployeeOnSameNode(NodeAccess other) =>
            IsOnSameNode(other) && IsSameGroupOrEmployeeRegardlessOfNode(other);

        /// <summary>
        /// For single NodeAccess
        /// </summary>
        public bool IsSameGroupOrEmployeeOnSameNodeWithSameAccess(NodeAccess other)
        {
            if (other == null)
                return false;

            if (!NodeId.HasValue)  // Den kan ikke være null
                return false;

            return NodeId == other.NodeId && GroupId == other.GroupId
                && StaffId == other.StaffId && Write == other.Write;
        }

        /// <summary>
        /// For single NodeAccess
        /// </summary>
        public static bool IsSameGroupOrEmployeeRegardlessOfNode(NodeAccess na1, NodeAccess na2) =>
            IsSameGroupRegardlessOfNode(na1, na2) || IsSameEmployeeRegardlessOfNode(na1, na2);

        #endregion Equals-metoder

        /// <summary>
        /// A set GroupId decides the format: group rows show GroupName, and all others show
        /// EmployeeName.
        /// </summary>
        public override string ToString() =>
            GroupId != null
                ? $"NodeAccess(NodeId: {this.NodeId}, GroupName: {this.GroupName}, Read: {this.Read}, Write: {this.Write}, Admin: {this.Admin}, Automatic: {this.Automatic})"
                : $"NodeAccess(NodeId: {this.NodeId}, EmployeeName: {this.EmployeeName}, Read: {this.Read}, Write: {this.Write}, Admin: {this.Admin}, Automatic: {this.Automatic})";

        #region Deklarert statisk

        /// <summary>
        /// For list of NodeAccess
        /// </summary>
        public static bool AreListsEqual(List<NodeAccess> list1, List<NodeAccess> list2)
        {
            // Begge er null
            if (list1 == null && list2 == null)
                return true;

            if (list1 != null && list2 == null)
                return false;

            if (list1 == null && list2 != null)
                return false;

            if (ReferenceEquals(list1, list2))
                return true;

            // Sjekker om listene har samme lengde
            if (list1.Count != list2.Count)
                return false;
            // Each slot holds the index of the list1 row that claimed that list2 row, or -1 while
            // it is unclaimed.
            var na2Indexes = new int[list1.Count];

            // Setter alle verdiene til -1, dette til å markere som ikke sjekket
            for (int index = 0; index < list1.Count; index++)
                na2Indexes[index] = -1;

            // Hver rad i list1 må finne en ennå ikke brukt rad i list2 som
            // tilhører samme Group eller Employee
            for (int i = 0; i < list1.Count; i++)
            {
                // Rows in list1 must not be null, because the match is called on na1.
                var na1 = list1[i];

                for (int j = 0; j < list2.Count; j++)
                {
                    var na2 = list2[j];

                    // Each list2 row can be claimed only once, so duplicates must pair one-to-one.
                    // For example, [A, A] against [A, B] leaves B unclaimed and gives false.
                    if (na2Indexes[j] == -1 && na1.IsSameGroupOrEmployeeRegardlessOfNode(na2))
                    {
                        na2Indexes[j] = i;
                        break;
                    }
                }
            }

            // Har ikke funnet tilsvarende rad i list1 for alle rader i list2
            foreach (var foundRow in na2Indexes)
                if (foundRow == -1)
                    return false;

            // The counts are equal and no slot is -1, so every row matched by group or employee.
            // Access flags and NodeId are not compared.
            return true;
        }

        /// <summary>
        /// For list of NodeAccess
        /// </summary>
        public static List<NodeAccess> ListSubtract(List<NodeAccess> list1, List<NodeAccess> list2)
        {
            // list1 must not be null. Rows are removed from this copy while list1 is enumerated,
            // so the enumerated list is never modified.
            List<NodeAccess> na = new List<NodeAccess>(list1);

            foreach (var removeRow in list2)
            {
                foreach (var row in list1)
                {
                    // A row is removed when it has the same GroupId, StaffId and Write as any row
                    // in list2.
                    if (row.IsSameGroupOrEmployeeRegardlessOfNodeWithSameAccess(removeRow))
                        na.Remove(row);
                }
            }
            return na;
        }

        /// <summary>
        /// For list of NodeAccess
        /// </summary>
        public static List<NodeAccess> ListUnion(List<NodeAccess> list1, List<NodeAccess> list2)
        {
            // Rows from list1 are kept as they are. A list2 row is added only if no kept or
            // already added row has the same group or employee, so the first occurrence wins.
            List<NodeAccess> na = new List<NodeAccess>(list1);

            foreach (var addRow in list2)
            {
                // Dette er en sjekk for å sikre at det ikke er en rad der tilsvarende StaffId eller GroupId eksisterer.
                if (na.FirstOrDefault(s => s.IsSameGroupOrEmployeeRegardlessOfNode(addRow)) == null)
                    if (na.FirstOrDefault(s => s.IsSameGroupOrEmployeeRegardlessOfNode(addRow)) == null)
                        na.Add(addRow);
            }
            return na;
        }

        #endregion Deklarert statisk
    }
}
