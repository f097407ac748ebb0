/*
 * Describes an organization type as a mapped record with a name, a display title and a set of
 * category flags. Equality and hashing go only by Name, and ToString shows the Title.
 */
using PrivaVia.Database.Generic;

namespace PrivaVia.Product.F2.Common.Members
{
    [Relation("OrganizationType")]
    public class OrganizationTypeObject
    {
        public OrganizationTypeObject() { }

        /// <summary>
        /// Sets the id directly even though the key is marked auto-increment, and leaves every flag
        /// false.
        /// </summary>
        public OrganizationTypeObject( int id, string name, string title )
        {
            this.Id = id;
            this.Name = name;
            this.Title = title;
        }

        [Mapping(Field.PrimaryKey, PrimaryKeyAutoIncrement = true)]
        public int Id { get; set; }
        public string Name { get; set; }
        public string Title { get; set; }
        public bool IsRestricted { get; set; }
        public bool IsExternal { get; set; }
        public bool IsPrivate { get; set; }
        public bool IsContactGroup { get; set; }
        public bool IsAuthority { get; set; }
        public bool IsTopOrganizationType { get; set; }
        public bool IsOperational { get; set; }
        public bool IsAccessGroup { get; set; }
        public bool IsTeam { get; set; }
        public bool IsDecentral { get; set; }

        /// <summary>
        /// Equality and the hash both go by Name, so two types with the same name and
        /// different ids compare equal and hash alike.
        /// </summary>
        public override bool Equals(object obj)
        {
            var toCompare = obj as OrganizationTypeObject;
            if (toCompare == null) return false;
            return toCompare.Name == Name;
        }

        public override int GetHashCode()
        {
            // A null Name hashes to 0, which agrees with Equals because two null names compare
            // equal.
            return this.Name == null ? 0 : this.Name.GetHashCode();
        }

        public override string ToString()
        {
            // Returns the Title as is, so it is null when no title is set.
            return this.Title;
        }
    }
}
