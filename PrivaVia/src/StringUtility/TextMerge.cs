/*
 * Provides the public entry points that merge a template string with a values object. Merge copies
 * its arguments or settings into a TextMergeParser, registers any extra named functions on it, and
 * then parses the text. TextMergeParameterProvider gives such functions typed, index-checked
 * access to their call arguments. Errors are raised through the tokenizer as TextMergeException,
 * whose message records where in the template parsing stopped.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Data.Common;
using System.Runtime.Serialization;

using PrivaVia.Utility.StringExtensions;

namespace PrivaVia.StringUtility;

[Serializable]
public class TextMergeException : ApplicationException
{
    /// <summary>
    /// The message is the formatted text, then the line and position in brackets, then the
    /// remaining text after Truncate(50) in parentheses.
    /// </summary>
    public TextMergeException(int lineno, int position, string remainingText, string format, params object[] args) :
        base(string.Format("{0} [line {1},{2}] ({3})", string.Format(format, args), lineno, position, remainingText.Truncate(50)))
    {
    }

    protected TextMergeException(SerializationInfo info, StreamingContext context) : base(info, context)
    {

    }
}

/// <summary>
/// Wraps the argument list of one function call. An index past the end throws the error built by
/// the tokenizer, naming the index and the function.
/// </summary>
internal class TextMergeParameterProvider : ITextMergeParameterProvider
{
    private string Function;
    private List<object> Parameters;
    private TextMergeTokenizer Tokenizer;

    public TextMergeParameterProvider(string function, List<object> parameters, TextMergeTokenizer tokenizer)
    {
        Function = function;
        Parameters = parameters;
        Tokenizer = tokenizer;
    }

    public bool IsType(int index, System.Type t)
    {
        if (Parameters.Count <= index)
            throw Tokenizer.BuildError("Missing parameter {0} for function '{1}'", index, Function);

        // A null argument has no type. IsAssignableFrom(null) is false, so a null argument never
        // matches any type.
        Type pType = Parameters[index]?.GetType();
        return t.IsAssignableFrom(pType);
    }

    public Type GetParameterType(int index)
    {
        if (Parameters.Count <= index)
            throw Tokenizer.BuildError("Missing parameter {0} for function '{1}'", index, Function);

        if (Parameters[index] == null)
            return null;

        return Parameters[index]?.GetType();
    }

    public object GetParameter(int index, System.Type t)
    {
        if (Parameters.Count <= index)
            throw Tokenizer.BuildError("Missing parameter {0} for function '{1}'", index, Function);

        // A null argument is returned without checking it against the requested type.
        if (Parameters[index] == null)
            return null;

        // A subclass or interface implementer of t is accepted. Any other type throws and reports
        // the actual type, the expected type and the function name.
        if (!t.IsAssignableFrom(Parameters[index].GetType()))
            throw Tokenizer.BuildError("Parameter {0} has wrong type '{1}' (expected '{2}' in function call '{3}')",
                index, Parameters[index].GetType(), t, Function);

        return Parameters[index];
    }

    public T GetParameter<T>(int index)
    {
        Type t = typeof(T);
        return (T)GetParameter(index, t);
    }
}

public class TextMergeSettings
{
    public bool DoHtmlEscapeValues { get; set; }

    public bool DoHtmlUnescapeCode { get; set; }

    public bool DoUrlEscapeValues { get; set; }

    public bool EmbedErrorMessages { get; set; }

    public bool NullValuesAsEmptyString { get; set; }

    public string DefaultDateFormat { get; set; }

    public IReadOnlyDictionary<string, Func<ITextMergeParameterProvider, object>> ExtraFunctions { get; set; }
}

public class TextMerge
{
    /// <summary>
    /// Convenience overload; what is not given is off (no escaping, no error messages, no date
    /// format), and NullValuesAsEmptyString is always false here.
    /// </summary>
    public static string Merge(string text, object values,
           bool doHtmlEscapeValues = false,
           bool doHtmlUnescapeCode = false, bool embedErrorMessages = false, string defaultDateFormat = null,
           IReadOnlyDictionary<string, Func<ITextMergeParameterProvider, object>> extraFunctions = null,
           bool doUrlEscapeValues = false
           )
    {
        var settings = new TextMergeSettings()
        {
            DoHtmlEscapeValues = doHtmlEscapeValues,
            DoHtmlUnescapeCode = doHtmlUnescapeCode,
            EmbedErrorMessages = embedErrorMessages,
            ExtraFunctions = extraFunctions,
            DefaultDateFormat = defaultDateFormat,
            NullValuesAsEmptyString = false,
            DoUrlEscapeValues = doUrlEscapeValues
        };

        return Merge(text, values, settings);
    }

    /// <summary>
    /// Extra functions are registered in the dictionary's enumeration order, all before parsing
    /// starts.
    /// </summary>
    public static string Merge(string text, object values, TextMergeSettings settings)
    {
        TextMergeParser parser = new TextMergeParser(values, settings);

        if (settings.ExtraFunctions != null)
        {
            foreach (var func in settings.ExtraFunctions)
                parser.AddFunction(func.Key, func.Value);
        }

        return parser.Parse(text);
    }
}
