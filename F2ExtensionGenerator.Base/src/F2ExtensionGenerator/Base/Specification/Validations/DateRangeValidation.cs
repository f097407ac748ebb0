/*
 * Describes a date range check whose bounds are expressions rather than constants. Each non-null
 * expression becomes a SetDateRangeAction, and the emitted attribute refers to each bound by a
 * generated member name. The bound and order checks all return true, because no constant exists to
 * test at generation time.
 */
using F2ExtensionGenerator.Base.Specification.Actions;
using F2ExtensionGenerator.Base.Specification.Properties;
using System.Collections.Generic;
using System.Linq;

namespace F2ExtensionGenerator.Base.Specification.Validations
{
    public class DateRangeValidation : RangeValidation
    {
        public SetDateRangeAction MinAction { get; set; }

        public SetDateRangeAction MaxAction { get; set; }

        private IExtensionIdentifierInfo IdentifierInfo { get; set; }

        private string PropertyName { get; set; }

        private string RecordName { get; set; }

        public DateRangeValidation(string minExpression, string maxExpression, IExtensionIdentifierInfo identifierInfo, string propertyName, string recordName)
        {
            this.IdentifierInfo = identifierInfo;
            this.PropertyName = propertyName;
            this.RecordName = recordName;

            // A null expression leaves that side's action null, and CreateMvcAttributes then
            // writes null for that bound.
            if (minExpression != null)
                this.MinAction = new SetDateRangeAction(this.IdentifierInfo, minExpression, SetDateRangeAction.MinOrMax.Min, this.PropertyName, this.RecordName);
            if (maxExpression != null)
                this.MaxAction = new SetDateRangeAction(this.IdentifierInfo, maxExpression, SetDateRangeAction.MinOrMax.Max, this.PropertyName, this.RecordName);
        }

        public override bool CheckMax() => true;

        public override bool CheckMin() => true;

        public override string CreateMvcAttributes(Property property, List<PageInfo> pages)
        {
            string pagesString = pages == null ? "" : ", new int[] { " + string.Join(",", pages.Select(p => p.PageNumber)) + " }";
            string min = "null";
            if(MinAction != null)
                min = "\"" + PropertyName + "__DateRangeMin\""; 
            string max = "null";
            if (MaxAction != null)
                max = "\"" + PropertyName + "__DateRangeMax\"";

            // Example: PropertyName Birth, only a max expression, and pages 1 and 2 give
            // [PrivaVia.F2.SelfService.Common.Validation.DateRange(null, "Birth__DateRangeMax",
            // new int[] { 1,2 })]. The name comes from the constructor, not from the property
            // argument. No visible-condition variant is written.
            return "[PrivaVia.F2.SelfService.Common.Validation.DateRange(" + min + ", " + max + pagesString +")]";
        }

        public override bool IsValidBound(object bound) => true;

        public override bool isValidRange() => true;
    }
}
