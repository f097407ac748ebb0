/*
 * Checks the two merge paths. Utility.MergeText fills $field$ markers from a Hashtable, with
 * optional HTML escaping and removal of unknown fields. TextMerge.Merge runs $[...]$ blocks with
 * conditions, loops, arithmetic and extra functions, and reports errors by line and column.
 */
using System.Collections;
using PrivaVia.StringUtility;
using Xunit;

namespace PrivaVia.Tests.Base
{
    public class TextMergeTests
    {
        [Fact]
        public void MergeText_fills_fields_with_prefix_format_and_escaping_and_keeps_unknown_ones()
        {
            var values = new Hashtable { ["Name"] = "Bo & Co", ["City"] = "", ["Date"] = new DateTime(2020, 1, 2), ["htmlBody"] = "<b>x</b>" };

            // The name lookup ignores case. With escaping on, "&" becomes "&amp;", but htmlBody's
            // markup stays as it is. The empty City drops both its field and one ", ", Date takes
            // the yyyy-MM-dd format, and the unknown $Missing$ stays.
            Assert.Equal("Kære Bo &amp; Co, 2020-01-02 <b>x</b> $Missing$",
                StringUtility.Utility.MergeText("Kære $name$$, :City$, ${Date:yyyy-MM-dd}$ $htmlBody$ $Missing$", values, true));
            // With the fourth argument true, the unknown $Missing$ is removed rather than kept,
            // and without escaping "&" stays as it is.
            Assert.Equal("Kære Bo & Co i Aarhus.", StringUtility.Utility.MergeText("Kære $name$$ i :Town$.$Missing$", new Hashtable { ["name"] = "Bo & Co", ["town"] = "Aarhus" }, false, true));
        }

        [Fact]
        public void Templates_run_conditions_loops_expressions_and_functions()
        {
            var values = new Hashtable { ["Name"] = "Anna", ["Items"] = new ArrayList { "a", "b", "c" }, ["Count"] = 3 };
            var settings = new TextMergeSettings { ExtraFunctions = new Dictionary<string, Func<ITextMergeParameterProvider, object>> { ["max"] = p => Math.Max(p.GetParameter<int>(0), p.GetParameter<int>(1)) } };

            // Count 3 > 2 and Items is not empty, so the first branch runs. The loop joins a, b
            // and c with ", ", and len("Anna") * 2 + 1 gives 9.
            Assert.Equal("Hej Anna: a, b, c (9)",
                TextMerge.Merge("$[if Count > 2 and not empty(Items)]$Hej $Name$: $[foreach item in Items; separator = \", \"]$$item$$[end]$$[else]$ingen$[end]$ ($[len(Name) * 2 + 1]$)", values, settings));
            // 10 - 3 - 2 gives 5 and 8 / 4 / 2 gives 1, which shows left-to-right grouping. max
            // comes from ExtraFunctions.
            Assert.Equal("5 1 2", TextMerge.Merge("$[10 - 3 - 2]$ $[8 / 4 / 2]$ $[max(1, 2)]$", values, settings));
        }

        [Fact]
        public void Template_errors_name_their_line_and_are_embedded_when_asked()
        {
            var error = Assert.Throws<TextMergeException>(() => TextMerge.Merge("a $[1 +\n  nothing(2)]$", new Hashtable(), new TextMergeSettings()));
            Assert.Equal("Unknown function 'nothing' [line 2,13] ()", error.Message);

            Assert.Equal("a Division by zero [line 1,6] () b", TextMerge.Merge("a $[5 / 0]$ b", new Hashtable(), new TextMergeSettings { EmbedErrorMessages = true }));
            Assert.Equal("a Unsupported type 'System.Int32' for if condition [line 1,8] () b", TextMerge.Merge("a $[if 1]$x$[end]$ b", new Hashtable(), new TextMergeSettings { EmbedErrorMessages = true }));
        }
    }
}
