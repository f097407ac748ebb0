using System;

namespace PrivaVia.Product.F2.Common
{
    /// <summary>
    /// Holds only a lock definition's name and description.
    /// </summary>
    public class NodeLockDefinitionDTO
    {
        // Denne klassen skal være ueten noen avhengigheter til databasen
        // Det er en data representasjon, kun DTO er Data Transfer Object

        public NodeLockDefinitionDTO(string name, string description)
        {
            this.Name = name;
            this.Description = description;
        }

        public string Name { get; set; }

        public string Description { get; set; }

        /// <summary>
        /// Private, so callers must supply a name and a description.
        /// </summary>
        private NodeLockDefinitionDTO() { }
    }
}
