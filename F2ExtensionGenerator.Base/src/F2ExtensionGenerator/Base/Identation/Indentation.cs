/*
 * Builds indentation strings: the factory makes a StringIndenter whose unit is a run of spaces,
 * and Indent repeats that unit once per level. Condition guards reject a space count below one and
 * a negative level.
 */
using System.Linq;

using PrivaVia.Linq;
using CuttingEdge.Conditions;

namespace F2ExtensionGenerator.Base.Identation
{
    public static class Indentation
    {

        public static IIndenter SpaceIndenter(int numberOfSpaces)
        {

            Condition.Requires(numberOfSpaces, nameof(numberOfSpaces)).IsGreaterOrEqual(1);

            return new StringIndenter(new string(' ', numberOfSpaces));

        }

    }

    public class StringIndenter : IIndenter
    {

        public string IndentString { get; }

        public StringIndenter(string indentString)
        {
            IndentString = indentString;
        }

        public string Indent(int level)
        {

            Condition.Requires(level, nameof(level)).IsGreaterOrEqual(0);

            // With a two-space unit and level 3, three copies are joined with no separator, giving
            // six spaces.
            return Enumerable.Repeat(IndentString, level).StringJoin("");

        }
    }

}
