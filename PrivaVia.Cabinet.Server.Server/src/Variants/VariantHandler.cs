/*
 * Stores and reads Variant rows. Creating a batch first rejects the whole batch if two variants
 * share task guide, record type, name and origin. Each variant is then created one by one, and the
 * Name check is applied per variant. Reads return the task guide origin variants of one task
 * guide, optionally only those without a record type.
 */
using System;
using System.Collections.Generic;
using PrivaVia.Comparison;
using PrivaVia.Database.Generic;
using PrivaVia.Linq;
using PrivaVia.Product.F2.Common.Variants;
using CuttingEdge.Conditions;

namespace PrivaVia.Cabinet.Server.Server.Variants
{
    public class VariantHandler
    {
        private GenericHandler<Variant> Handler { get; set; }
        
        public VariantHandler()
        {
            Handler = new GenericHandler<Variant>();
        }
        
        public void Create(Variant variant)
        {
            // A null Name throws before anything is written for this variant.
            variant.Name.Requires(nameof(variant.Name)).IsNotNull();
            Handler.Create(variant);
        }

        public void Create(IEnumerable<Variant> variants)
        {
            // Two variants count as equal when TaskGuide_Id, RecordType, Name and Origin all
            // match.
            var equalityComparer = EqualityComparers.And(
                EqualityComparers.And(
                    EqualityComparers.And(
                        EqualityComparers.FromValueSelector<Variant>(v => v.TaskGuide_Id),
                        EqualityComparers.FromValueSelector<Variant>(v => v.RecordType)),
                    EqualityComparers.FromValueSelector<Variant>(v => v.Name)),
                EqualityComparers.FromValueSelectorAndEqualityComparer<Variant, VariantOriginEnum>(v => v.Origin, EqualityComparer<VariantOriginEnum>.Default));
            // Throws on the first duplicate found, before any variant of the batch is written.
            foreach (var variantToCreate in variants.NonDistinctElements(equalityComparer))
                throw new ApplicationException($"The variant with the Name '{variantToCreate.Name}', and RecordType '{variantToCreate.RecordType}', are duplicated for the task guide with id '{variantToCreate.TaskGuide_Id}'");
            // Variants are created in sequence. A null Name throws only when that variant is
            // reached, after the earlier ones have been written.
            foreach (var variant in variants)
                Create(variant);
        }

        public List<Variant> GetFromTaskGuideId(long taskGuideId, bool onlyGlobal = false)
        {
            // Only variants of task guide origin are read.
            var sql = "TaskGuide_Id = @taskGuideId AND Origin = @origin";
            // Keeps only variants with no record type, which the two-argument constructor
            // produces.
            if (onlyGlobal) sql += " AND RecordType IS NULL";
            return Handler.Read(sql, new { taskGuideId, origin = Product.F2.Common.Variants.VariantOriginEnum.TaskGuideOrigin });
        }
    }
}
