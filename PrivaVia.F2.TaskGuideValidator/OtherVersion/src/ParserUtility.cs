/*
 * Declares an empty ParserUtility class with no members or behaviour.
 */
using PrivaVia.F2.StandaloneParser;

namespace PrivaVia.F2.TaskGuideValidator
{
    public class ParserUtility
    {
    }
}
