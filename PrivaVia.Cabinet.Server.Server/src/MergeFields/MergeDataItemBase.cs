/*
 * Describes one flattened merge-data entry and derives from its key and path how it is classified,
 * what localized description it gets, and how it becomes the DTOs sent to clients. The constructor
 * computes everything once: the value wrapper comes from the subclass, then the field type and
 * description are derived from Key and Path. The field type is fixed by a chain of prefix checks.
 * The description is looked up in the localizer, with party keys first reduced to their property
 * name.
 */
using System;
using System.Collections.Generic;
using PrivaVia.Product.F2.Common.MergeFields;
using PrivaVia.Utility;
using PrivaVia.Utility.StringExtensions;
using PrivaVia.Utility.Types;

namespace PrivaVia.Cabinet.Server.Server.MergeFields
{
    public abstract class MergeDataItemBase
    {
        public string Key { get; }
        public MergeFieldType Type { get; }
        public string Description { get; }
        public string Path { get; }
        public MergeDataValueBase Value { get; }

        public abstract string MergeCode { get; }

        /// <summary>
        /// Key and Path must be assigned before Type and Description are computed, because both
        /// derivations read them; GetMergeDataValue is a subclass override called before the
        /// subclass constructor body runs.
        /// </summary>
        public MergeDataItemBase(string key, string path, object value)
        {
            Path = path;
            Value = GetMergeDataValue(value);
            Key = key;
            Type = GetMergeFieldType();
            Description = GetDescription();
        }

        protected abstract MergeDataValueBase GetMergeDataValue(object value);

        /// <summary>
        /// The first matching test wins, so the order decides the type when a key fits several
        /// prefixes; a Path containing the case var or field marker overrides the key's own prefix.
        /// </summary>
        private MergeFieldType GetMergeFieldType()
        {
            if (Key == "#PhraseVariantKeys") return MergeFieldType.PhraseVariantKeys;
            if (Key.StartsWith(MergeFieldConstants.CaseVarData) || IsTaskGuideRecordVar) return MergeFieldType.TaskGuideVar;
            if (Key.StartsWith(MergeFieldConstants.CaseFieldData) || IsTaskGuideRecordField) return MergeFieldType.TaskGuideField;
            if (MergeFieldConstants.DossierParties.HasDossierPartyPrefix(Key)) return MergeFieldType.DossierParty;
            if (Key.StartsWith(MergeFieldConstants.Dossier)) return MergeFieldType.Dossier;
            if (Key.StartsWith(MergeFieldConstants.Document)) return MergeFieldType.Document;
            if (MergeFieldConstants.CaseParties.HasCasePartyPrefix(Key)) return MergeFieldType.CaseParty;
            if (Key.StartsWith(MergeFieldConstants.Case)) return MergeFieldType.Case;
            return MergeFieldType.Unknown;
        }

        private bool IsTaskGuideRecordVar => Path.Contains(MergeFieldConstants.CaseVarData);
        private bool IsTaskGuideRecordField => Path.Contains(MergeFieldConstants.CaseFieldData);

        /// <summary>
        /// Returns null rather than the raw key when the localizer has no entry, so unlocalized
        /// items carry no description.
        /// </summary>
        string GetDescription()
        {
            var fallback = GetPartyPropertyText() ?? Key;
            var keyToTranslate = fallback + "#MergeField{noext}";
            var locRes = FileLocalizer.Default.LocalizedDetailedResult(keyToTranslate);
            return locRes.WasLocalized ? locRes.Result : null;
        }

        /// <summary>
        /// Party keys are translated per property rather than per full key: a key splitting into
        /// "X_Y_Z_Name" yields "partyproperty_Name"; fewer than four underscore-separated parts
        /// gives null and the whole key is used.
        /// </summary>
        private string GetPartyPropertyText()
        {
            if (!MergeFieldConstants.CaseParties.HasCasePartyPrefix(Key) && !MergeFieldConstants.DossierParties.HasDossierPartyPrefix(Key))
                return null;

            var keySplit = Key.Split('_');

            if (keySplit.Length < 4)
                return null;

            var propertyPart = GetPartyPropertyText(keySplit);
            return "partyproperty_" + propertyPart;
        }

        /// <summary>
        /// If "_" plus the last part equals NodePartySuffix, the property sits one part earlier:
        /// for parts [.., "Phone", S] where "_S" is that suffix, the result is "Phone".
        /// </summary>
        static string GetPartyPropertyText(string[] keySplit)
        {
            var lastKeyPart = keySplit[keySplit.Length - 1];
            return "_" + lastKeyPart == MergeFieldConstants.NodePartySuffix
                ? keySplit[keySplit.Length - 2] // special case where node party is the last key part
                : lastKeyPart;
        }

        public MergeFieldDTO ToMergeField() => new MergeFieldDTO(MergeCode, Path, Value.ValueString, Value.TypeName, Type, Description);
        public MergeFieldOccurrencesDTO ToMergeFieldOccurrences(List<MergeFieldOccurrenceDTO> occurrences) => new MergeFieldOccurrencesDTO(MergeCode, Type, Description, occurrences);
        public virtual MergeFieldOccurrenceDTO ToMergeFieldOccurrence() => new MergeFieldOccurrenceDTO(Path, Value.ValueString, Value.TypeName, Type);
    }
}
