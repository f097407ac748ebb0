using PrivaVia.F2.Caching.Dependencies;
using PrivaVia.F2.ServiceDefinitions;
using PrivaVia.F2.ServiceDefinitions.TaskGuideValidation;
using PrivaVia.F2.StandaloneParser.TaskGuideParser;
using PrivaVia.F2.StandaloneParser;
using PrivaVia.F2.StandaloneParser.Settings;
using PrivaVia.F2.TaskGuides.Dependencies;
using PrivaVia.F2.TaskGuides.PrecompiledQueries;

namespace PrivaVia.F2.TaskGuideValidator
{
    /// <summary>
    /// Declares no members, so instances carry no state or behaviour.
    /// </summary>
    public class ParserUtility
    {
    }
}
