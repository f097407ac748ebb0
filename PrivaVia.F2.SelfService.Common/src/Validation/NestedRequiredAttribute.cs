/*
 * Required checks for fields inside a list of records. A field is required only on listed pages,
 * and only when the list named for that page exists on the model and holds at least one record.
 * The If variant also needs ValidationUtility to report the validation active for its
 * dependencies.
 */
using PrivaVia.F2.SelfService.Common.DataTypes;
using PrivaVia.Utility;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Reflection;

namespace PrivaVia.F2.SelfService.Common.Validation
{
    public class NestedRequiredAttribute : RequiredAttribute
    {
        private static LocalizeFormatDelegate _ = new LocalizeFormatDelegate(FileLocalizer.Default.Localize);

        public string[] ListNames { get; protected set; }
        public NestedRequiredAttribute(int[] pages = null, string[] listNames = null) : base(null)
        {
            Pages = pages;
            ListNames = listNames;
        }

        protected override ValidationResult IsValid(object value, ValidationContext context)
        {
            var currentPage = context.ObjectInstance is IHaveCurrentPage ? ((IHaveCurrentPage)context.ObjectInstance).CurrentPage ?? 0 : 0;

            // Unlike the other page filters here, a null page list means the check never runs. The
            // page's position picks its list name: pages 2 and 5 with lists A and B check list B
            // on page 5; a repeated page uses its first position.
            var pageIndex = Array.IndexOf(Pages ?? new int[0], currentPage);
            if (pageIndex != -1)
            {
                var listName = ListNames[pageIndex];
                // A missing property, or a value that isn't a sequence of IRecord, passes.
                var existingProperty = context.ObjectType.GetProperty(listName);
                if (existingProperty != null)
                {
                    var resolvedList = existingProperty.GetValue(context.ObjectInstance) as IEnumerable<IRecord>;
                    if (resolvedList != null && resolvedList.Any())
                    {
                        return base.IsValid(value, context);
                    }
                }
            }
            return ValidationResult.Success;
        }

    }

    public class NestedRequiredIfAttribute : NestedRequiredAttribute
    {
        private static LocalizeFormatDelegate _ = new LocalizeFormatDelegate(FileLocalizer.Default.Localize);

        public string[] DependsOn { get; protected set; }
        public NestedRequiredIfAttribute(string[] dependsOn, int[] pages = null, string[] listNames = null) : base(pages, listNames)
        {
            DependsOn = dependsOn;
        }

        protected override ValidationResult IsValid(object value, ValidationContext context)
        {
            if (ValidationUtility.IsActiveValidation(context, DependsOn))
                return base.IsValid(value, context);
            return ValidationResult.Success;
        }
    }
}
