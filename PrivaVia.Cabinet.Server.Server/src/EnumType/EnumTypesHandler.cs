/*
 * Reads and writes enum types through a GenericHandler. Most reads are localized, which overwrites
 * each returned object's Title in place with EnumTypeLocalizer's title.
 * GetEnumTypeByTypeIdUnlocalized skips that step, so its result can be changed and written back.
 * Create checks lengths and id uniqueness before inserting.
 */
using PrivaVia.Database.Generic;
using PrivaVia.ErrorHandling;
using PrivaVia.Product.F2.Common.EnumType;
using CuttingEdge.Conditions;
using log4net;
using PrivaVia.Utility;
using PrivaVia.Database;
using static PrivaVia.Utility.FileLocalizer;

namespace PrivaVia.Cabinet.Server.Server.EnumType
{
    public class EnumTypesHandler
    {
        GenericHandler<EnumType> handler;
        public EnumTypesHandler()
        {
            handler = new GenericHandler<EnumType>();
        }
        public List<EnumType> GetEnumTypes(int type)
        {
            // Returns the matching types ordered by Id.
            return LocalizeTypes(handler.Read("Type = @Type", new { Type = type }, -1, "Id"));
        }

        public List<EnumType> GetAllEnumTypes()
        {
            return LocalizeTypes(handler.Read(""));
        }

        private static EnumType LocalizeType(EnumType type)
        {
            // Passes null through, so GetEnumTypeByTypeIdLocalized returns null for an unknown id.
            if (type != null)
                type.Title = EnumTypeLocalizer.GetLocalizedTitle(type.Id, type.Title);
            return type;
        }

        private static List<EnumType> LocalizeTypes(List<EnumType> types)
        {
            // Changes the listed objects in place and returns the same list.
            foreach (var et in types)
                LocalizeType(et);
            return types;
        }

        public EnumType GetEnumTypeByTypeIdUnlocalized(string typeId)
        {
            return handler.Read("Id = @typeId", new { typeId }, -1, "Id").FirstOrDefault();
        }

        public EnumType GetEnumTypeByTypeIdLocalized(string typeId)
        {
            return LocalizeType(GetEnumTypeByTypeIdUnlocalized(typeId));
        }

        public EnumType Create(string enumTypeName, string enumTypeId, string description)
        {
            Condition.Requires(enumTypeId, "enumTypeId").IsNotNull();
            // IsShorterThan(41) allows at most 40 characters: a 40-character id passes and a
            // 41-character one fails. The description is limited to 255 characters.
            Condition.Requires(enumTypeId, "enumTypeId").IsShorterThan(41);
            Condition.Requires(enumTypeName, "enumTypeName").IsNotNull();
            Condition.Requires(enumTypeName, "enumTypeName").IsShorterThan(41);
            Condition.Requires(description, "description").IsShorterThan(256);

            // Checks for an existing id with a query before inserting, so a duplicate raises a
            // localized ValidationException.
            if (handler.Read("id = @param1", new object[] { enumTypeId }).Any())
                throw new ValidationException(_("There is already an enumtype with type id '{0}'",enumTypeId));

            // New types get Type 1 and MaxLevels 1, so GetEnumTypes(1) lists them.
            var id = new EnumType { Id = enumTypeId, Title = enumTypeName, Description = description, Type = 1, MaxLevels = 1 };
            handler.Create(id);
            // Reads the row back so the caller gets its stored, unlocalized state.
            return handler.Get(enumTypeId);

        }

        public EnumType Update(EnumType et)
        {
            // Returns the same object on success, or null when the handler's Update returns false.
            return handler.Update(et) ? et : null;
        }
    }
}
