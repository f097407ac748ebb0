/*
 * Base persisted identity reference: a reference string plus created and last-updated audit
 * fields, and the virtual hooks each subclass overrides. Each hook picks one thing for the
 * subclass: its DTO type, its list in an IdentityReferencesDefinition, or its fetcher. A subclass
 * ToDTO creates its own DTO type and calls PopulateDTO to copy the shared fields. In this base
 * class the definition hook adds nothing and the fetcher is null, so callers must handle a null
 * fetcher.
 */
using System;
using PrivaVia.Cabinet.Server.Server.IdentityReferences.IdentityReferencesParsing;
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common.IdentityReferences;

namespace PrivaVia.Cabinet.Server.Server.IdentityReferences
{
    [Relation("IdentityReference")]
    public class IdentityReference
    {
        [Mapping(Field.PrimaryKey, PrimaryKeyAutoIncrement = true)]
        public int Id { get; set; }

        public string Reference { get; set; }

        [Mapping(Field.Simple)]
        public DateTime Created { get; set; }
        [Mapping(Field.Simple)]
        public string CreatedBy { get; set; }

        [Mapping(Field.Simple)]
        public DateTime LastUpdated { get; set; }
        [Mapping(Field.Simple)]
        public string LastUpdatedBy { get; set; }

        public IdentityReference(){}

        public IdentityReference(CreateOrUpdateIdentityReferenceArgs args)
        {
            Id = args.Id;
            Reference = args.Reference;
            Created = args.Created;
            CreatedBy = args.CreatedBy;
            LastUpdated = args.LastUpdated;
            LastUpdatedBy = args.LastUpdatedBy;
        }

        public virtual IdentityReferenceDTO ToDTO()
        {
            IdentityReferenceDTO dto = new IdentityReferenceDTO();
            PopulateDTO(dto);
            return dto;
        }

        public virtual void AddToDefinition(IdentityReferencesDefinition idRefsDef)
        {}

        /// <summary>
        /// Compares only Reference and ignores the runtime type of either side; a null idRef throws
        /// NullReferenceException here, whereas the subclass overrides return false first because
        /// their as-cast yields null.
        /// </summary>
        public virtual bool IsEqual(IdentityReference idRef)
        {
            return Reference == idRef.Reference;
        }

        public virtual IIdentityReferenceFetcher GetIdentityReferenceFetcher()
        {
            return null;
        }

        public void PopulateDTO(IdentityReferenceDTO dto)
        {
            dto.Id = Id;
            dto.Reference = this.Reference;
            dto.Created = this.Created;
            dto.CreatedBy = this.CreatedBy;
            dto.LastUpdated = this.LastUpdated;
            dto.LastUpdatedBy = this.LastUpdatedBy;
        }
    }
}
