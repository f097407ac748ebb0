/*
 * Defines search template column types that are read from XML. Each type turns a user's condition
 * into a SQL fragment whose parameter placeholders are named after the column Id. Each type also
 * converts a raw database value into a typed search value DTO and describes itself to clients as a
 * column DTO. The shared base class holds the XML attributes and builds qualified column
 * references. It also copies the common fields into DTOs for every subtype.
 */
using PrivaVia.Cabinet.Server.Server.SearchTemplates.SearchTemplatesParsing;
using PrivaVia.Cabinet.Server.Server.TaskManagement;
using PrivaVia.FileHandling;
using PrivaVia.Utility;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using PrivaVia.Product.F2.Common.SearchTemplates.Utility;

namespace PrivaVia.Cabinet.Server.Server.SearchTemplates.SearchTemplatesParsing
{
    /// <summary>
    /// Column holding a yes/no value. Database values arrive as 0/1 numbers, as "0"/"1" strings or
    /// as booleans.
    /// </summary>
    public class SearchTemplateBoolColumnDefinition : SearchTemplateColumnDefinition
    {
        public override string GetConditionSQL(Product.F2.Common.SearchTemplates.Utility.SearchTemplateConditionValue conditionValue)
        {
            if (conditionValue is Product.F2.Common.SearchTemplates.Utility.SearchTemplateBoolConditionValue boolConditionValue)
            {
                if (boolConditionValue.ConditionValue == Product.F2.Common.YesNoDontCareUndefinedType.Yes ||
                   boolConditionValue.ConditionValue == Product.F2.Common.YesNoDontCareUndefinedType.No)
                {
                    return $"({Value}) = @{Id}";
                }

                if (boolConditionValue.ConditionValue == Product.F2.Common.YesNoDontCareUndefinedType.Undefined)
                {
                    return $"({Value}) is null";
                }
            }

            return null;
        }

        public override Product.F2.Common.SearchTemplates.DTOs.SearchTemplateSearchValue GenerateSearchValue(object rawData)
        {
            var srcRawData = rawData as string;
            // Only the exact strings "0" and "1" map to numbers, and any other string becomes
            // null. Non-string input is tried as a boxed int.
            var rawDataInt = srcRawData != null ? (srcRawData == "0" ? 0 : srcRawData == "1" ? 1 : (int?) null) : rawData as int?;
            var rawDataBoolTemp = rawData as bool?;
            // A 0 or 1 result takes priority, otherwise the value falls back to a boxed bool.
            // Example: the int 1 gives true, the bool false gives false, and "yes" or DBNull gives
            // null.
            var rawDataBool =  
                        rawDataInt == 0 ? false : 
                        rawDataInt == 1 ? true : rawDataBoolTemp;

            return new Product.F2.Common.SearchTemplates.DTOs.SearchTemplateBoolSearchValue
            {
                Id = Id,
                Value = rawDataBool
            };
        }

        public override Product.F2.Common.SearchTemplates.DTOs.SearchTemplateColumnDTO ToDTO()
        {
            var dto = new Product.F2.Common.SearchTemplates.DTOs.SearchTemplateBoolColumnDTO();
            FillBaseDTO(dto);
            return dto;
        }
    }

    /// <summary>
    /// The XmlInclude list names the subclasses that the serializer can create when a column
    /// element carries an xsi:type.
    /// </summary>
    [XmlInclude(typeof(SearchTemplateBoolColumnDefinition))]
    [XmlInclude(typeof(SearchTemplateDateColumnDefinition))]
    [XmlInclude(typeof(SearchTemplateEnumColumnDefinition))]
    [XmlInclude(typeof(SearchTemplateIntColumnDefinition))]
    [XmlInclude(typeof(SearchTemplateStringColumnDefinition))]
    public abstract class SearchTemplateColumnDefinition
    {
        public abstract Product.F2.Common.SearchTemplates.DTOs.SearchTemplateColumnDTO ToDTO();
        public abstract Product.F2.Common.SearchTemplates.DTOs.SearchTemplateSearchValue GenerateSearchValue(object rawData);
        public abstract string GetConditionSQL(Product.F2.Common.SearchTemplates.Utility.SearchTemplateConditionValue conditionValue);

        [XmlAttribute("Title")]
        public string Title { get; set; }
        [XmlAttribute("Id")]
        public string Id { get; set; }
        [XmlAttribute("SearchWatermark")]
        public string SearchWatermark { get; set; }
        /// <summary>
        /// When the Searchable attribute is absent from the XML, the column stays searchable.
        /// </summary>
        [XmlAttribute("Searchable")]
        public bool Searchable { get; set; } = true;
        [XmlAttribute("Value")]
        public string Value { get; set; }

        /// <summary>
        /// A Value containing a space is treated as an expression and wrapped in parentheses. Any
        /// other Value is a column name, qualified by the bracketed data source. Example: with
        /// source "dbo.Docs" and Value "Title", the result is "[dbo].[Docs].[Title]". With Value "a
        /// + b", the result is "(a + b)".
        /// </summary>
        public string GenerateSQL(SearchTemplateConditionValue conditionValue, string templateDataSource)
        {
            return conditionValue.GenerateSQL(Id, (Value.Contains(" ") ? "(" + Value + ")" : splitCombine(templateDataSource) + ".[" + Value + "]"));
        }

        public void GetParameterValues(SearchTemplateConditionValue conditionValue, Dictionary<string, object> parameters)
        {
            conditionValue.GetParameterValues(Id, parameters);
        }

        /// <summary>
        /// Value, which holds the SQL expression, is not copied, so clients receive only Id, Title,
        /// SearchWatermark and Searchable. Each subtype's ToDTO creates its own DTO type and then
        /// calls this method.
        /// </summary>
        public void FillBaseDTO(Product.F2.Common.SearchTemplates.DTOs.SearchTemplateColumnDTO dto)
        {
            dto.Id = Id;
            dto.Title = Title;
            dto.SearchWatermark = SearchWatermark;
            dto.Searchable = Searchable;
        }

        /// <summary>
        /// Strips any existing brackets, splits the name on dots and brackets each part again, so
        /// both "[dbo].Docs" and "dbo.Docs" become "[dbo].[Docs]".
        /// </summary>
        private string splitCombine(string s)
        {
            return string.Join(".", s.Replace("[", "").Replace("]", "").Split('.').Select(str => "[" + str + "]"));
        }
    }

    public class SearchTemplateDateColumnDefinition : SearchTemplateColumnDefinition
    {
        public override string GetConditionSQL(Product.F2.Common.SearchTemplates.Utility.SearchTemplateConditionValue conditionValue)
        {
            if (conditionValue is Product.F2.Common.SearchTemplates.Utility.SearchTemplateDateConditionValue dateConditionValue)
            {
                if (dateConditionValue.ConditionFromValue?.DisplayValue != null &&
                    dateConditionValue.ConditionToValue?.DisplayValue != null)
                {
                    return $"({Value}) >= @{Id}FromDate and ({Value}) <= @{Id}ToDate";
                }

                if (dateConditionValue.ConditionFromValue?.DisplayValue != null)
                {
                    return $"({Value}) >= @{Id}FromDate";
                }

                if (dateConditionValue.ConditionToValue?.DisplayValue != null)
                {
                    return $"({Value}) <= @{Id}ToDate";
                }
            }

            return null;
        }

        public override Product.F2.Common.SearchTemplates.DTOs.SearchTemplateSearchValue GenerateSearchValue(object rawData)
        {
            // DBNull becomes null. Any other value must be a boxed DateTime, because the cast
            // throws InvalidCastException for other types.
            return new Product.F2.Common.SearchTemplates.DTOs.SearchTemplateDateSearchValue
            {
                Id = Id,
                Value = rawData == DBNull.Value ? null : (DateTime?)rawData
            };
        }

        public override Product.F2.Common.SearchTemplates.DTOs.SearchTemplateColumnDTO ToDTO()
        {
            var dto = new Product.F2.Common.SearchTemplates.DTOs.SearchTemplateDateColumnDTO();
            FillBaseDTO(dto);
            return dto;
        }
    }

    public class SearchTemplateDecimalColumnDefinition : SearchTemplateColumnDefinition
    {
        /// <summary>
        /// Works like the date column, except that a bound counts whenever the bound object itself
        /// is non-null. The parameters use the suffixes FromValue and ToValue.
        /// </summary>
        public override string GetConditionSQL(Product.F2.Common.SearchTemplates.Utility.SearchTemplateConditionValue conditionValue)
        {
            if (conditionValue is Product.F2.Common.SearchTemplates.Utility.SearchTemplateDecimalConditionValue decimalConditionValue)
            {
                if (decimalConditionValue.ConditionFromValue != null &&
                    decimalConditionValue.ConditionToValue != null)
                {
                    return $"({Value}) >= @{Id}FromValue and ({Value}) <= @{Id}ToValue";
                }

                if (decimalConditionValue.ConditionFromValue != null)
                {
                    return $"({Value}) >= @{Id}FromValue";
                }

                if (decimalConditionValue.ConditionToValue != null)
                {
                    return $"({Value}) <= @{Id}ToValue";
                }
            }

            return null;
        }

        public override Product.F2.Common.SearchTemplates.DTOs.SearchTemplateSearchValue GenerateSearchValue(object rawData)
        {
            // Unboxing to decimal? requires a boxed decimal exactly, so a boxed int or double
            // throws InvalidCastException. DBNull becomes null.
            return new Product.F2.Common.SearchTemplates.DTOs.SearchTemplateDecimalSearchValue
            {
                Id = Id,
                Value = rawData == DBNull.Value ? null : (decimal?)rawData
            };
        }

        public override Product.F2.Common.SearchTemplates.DTOs.SearchTemplateColumnDTO ToDTO()
        {
            var dto = new Product.F2.Common.SearchTemplates.DTOs.SearchTemplateDecimalColumnDTO();
            FillBaseDTO(dto);
            return dto;
        }
    }
}
