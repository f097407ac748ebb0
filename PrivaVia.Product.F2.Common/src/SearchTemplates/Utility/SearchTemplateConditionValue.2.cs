/*
 * Contract for one search-template condition. It can copy and clear itself, take the condition
 * values of another instance, report whether anything is set, and render itself as a SQL fragment
 * plus named parameters. GenerateSQL and GetParameterValues must agree on the parameter names,
 * which both build from the same templateColumnIdentity.
 */
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Xml.Serialization;

namespace PrivaVia.Product.F2.Common.SearchTemplates.Utility
{
    [XmlInclude(typeof(SearchTemplateBoolConditionValue))]
    [XmlInclude(typeof(SearchTemplateDateConditionValue))]
    [XmlInclude(typeof(SearchTemplateEnumConditionValue))]
    [XmlInclude(typeof(SearchTemplateIntConditionValue))]
    [XmlInclude(typeof(SearchTemplateStringConditionValue))]
    [XmlInclude(typeof(SearchTemplateDecimalConditionValue))]
    public abstract class SearchTemplateConditionValue
    {
        public string Id { get; set; }

        public string Title { get; set; }

        /// <summary>
        /// Limited to 400 characters for data-annotation validation.
        /// </summary>
        [StringLength(400)] public string Watermark { get; set; }

        public abstract SearchTemplateConditionValue Copy();

        public abstract void Clear();

        protected abstract string GetDiffValue();

        public abstract SearchTemplateConditionValue CopyConditionValues(
            SearchTemplateConditionValue other);

        public abstract bool HasCondition();

        public abstract string GenerateSQL(string templateColumnIdentity, string columnDataSource);

        public abstract void GetParameterValues(
            string templateColumnIdentity, Dictionary<string, object> parameters);
    }
}
