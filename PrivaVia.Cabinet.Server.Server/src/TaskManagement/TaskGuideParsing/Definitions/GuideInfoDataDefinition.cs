/*
 * Holds a guide's three optional layout sections, HeaderLayout, Layout and SideBar, as read from
 * XML. Checking, parsing and reference gathering are passed on to whichever sections are present,
 * and a missing section means nothing to do. Check appends to the caller's error list.
 * ParseLayouts changes the context fields of its args while each section is parsed and sets the
 * description back before returning.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Helpers;
using PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideValidating;
using PrivaVia.Product.F2.Common.TaskManagement;
using PrivaVia.Product.F2.Common.TaskManagement.Fields;
using PrivaVia.Product.F2.Common.TaskManagement.Layout;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement.TaskGuideParsing.Definitions
{
    public class GuideInfoDataDefinition
    {
        [XmlElement("HeaderLayout")]
        public LayoutDefinition HeaderLayout { get; set; }

        [XmlElement("Layout")]
        public LayoutDefinition Layout { get; set; }

        [XmlElement("SideBar")]
        public SideBarDefinition SideBar { get; set; }

        public void Check(CheckArgs args, List<string> errors)
        {
            // Both sections are still checked below after this error, so one pass reports the
            // conflict together with any errors inside either section.
            if (HeaderLayout != null && SideBar != null)
            {
                errors.Add("It is not allowed to have both a HeaderLayout and a SideBar");
            }

            // Header and side bar get the same flag pair, while Layout differs in the first flag;
            // the string names the section being checked.
            HeaderLayout?.Check(CheckHelper.CreateCheckLayoutArgs(args, true, false, "HeaderLayout", errors));
            SideBar?.Check(CheckHelper.CreateCheckLayoutArgs(args, true, false, "SideBar", errors));
            Layout?.Check(CheckHelper.CreateCheckLayoutArgs(args, false, false, "Layout", errors));
        }

        public void ParseLayouts(ParseLayoutArgs args)
        {
            // Saved so the caller's context description is restored at the end, since each section
            // overwrites it.
            var oldContext = args.ContextDescription;
            if (HeaderLayout != null)
            {
                args.ContextDescription = "HeaderLayout";
                args.IsReadOnlyContext = true;
                HeaderLayout.ParseLayouts(args);
                // This resets to false, not to the value on entry. With a HeaderLayout present,
                // Layout is parsed with IsReadOnlyContext false even if the caller passed true;
                // without one, Layout sees the caller's value.
                args.IsReadOnlyContext = false;
            }

            if (Layout != null)
            {
                args.ContextDescription = "Layout";
                Layout.ParseLayouts(args);
            }

            if (SideBar != null)
            {
                args.ContextDescription = "SideBar";
                args.IsReadOnlyContext = true;
                SideBar.ParseLayouts(args);
                args.IsReadOnlyContext = false;
            }

            args.ContextDescription = oldContext;
        }

        public IEnumerable<Tuple<IEnumerable<RecordTypeDefinition>, string>> GetDisplayVarReferences(
            GetDisplayVarReferencesArgs args)
        {
            var result = Enumerable.Empty<Tuple<IEnumerable<RecordTypeDefinition>, string>>();
            if (HeaderLayout != null)
                result = result.Concat(HeaderLayout.GetDisplayVarReferences(args));
            if (Layout != null)
                result = result.Concat(Layout.GetDisplayVarReferences(args));
            if (SideBar != null)
                result = result.Concat(SideBar.GetDisplayVarReferences(args));
            return result;
        }

        public void GetReferencedFields(HashSet<FieldReference> fields)
        {
            // Layouts are reached through their Content, which is skipped when null, while the
            // side bar gathers its own fields; all results go into the caller's set.
            HeaderLayout?.Content?.GetReferencedFields(fields);
            Layout?.Content?.GetReferencedFields(fields);
            SideBar?.GetReferencedFields(fields);
        }
    }
}
