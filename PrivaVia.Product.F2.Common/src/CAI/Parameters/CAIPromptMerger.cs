namespace PrivaVia.Product.F2.Common.CAI.Parameters;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using Utility;
using StringTokenFormatter;
using static Utility.FileLocalizer;

#pragma warning disable CS1591 // Missing XML comment for publicly visible type or member

/// <summary>
/// Fills "@(Name)" tokens in a prompt from the properties of a parameters object, and checks a
/// prompt against the names known for a context type.
/// </summary>
public class CAIPromptMerger
{
  private static readonly LocalizeFormatDelegate _ = Default.Localize;

  /// <summary>Parser used for identifying tokens when injection parameters into prompts.</summary>
  private static readonly StringTokenFormatter.RegexTokenParser Parser = new(AIParameterMarkers.Instance);

  /// <summary>Contains dummy parameter objects for each known prompt type. Each dummy values is simply constructed with its property names.</summary>
  private static Dictionary<AIContextType, object> DummyParameters { get; } = new()
  {
    { AIContextType.Chat, new ChatDummy() },
    { AIContextType.Dossier, new DossierDummy() }
  };

  /// <summary>Contains the available parameter names for each known prompt type, one per line.</summary>
  private static Dictionary<AIContextType, string> ParameterNames { get; } = new();

  /// <summary>Regex for matching all missing parameters in a prompt after merging with dummy parameters.</summary>
  private static Regex MissingParametersRegex { get; } = new("@\\((?<missing>\\w+)\\)");

  /// <summary>
  /// Field initializers have already run at this point, so both dictionaries exist. Only string
  /// properties become names, for Dossier "@(Subject)", "@(Sender)" and so on, one per line.
  /// </summary>
  static CAIPromptMerger()
  {
    foreach (var item in DummyParameters)
    {
      var properties = item.Value.GetType().GetProperties();
      var names = properties.Where(p => p.PropertyType.Name == "String").Select(p => p.Name);

      var parameterNames = string.Join(Environment.NewLine, names.Select(n => $"@({n})"));
      ParameterNames[item.Key] = parameterNames;
    }
  }

  public CAIPromptMerger(string prompt)
  {
    Prompt = prompt;
  }

  /// <summary>Validate is the prompt parameters is valid by merging th eprompt with dummy parameters and verify that there are now missing parameters left in the prompt.</summary>
  public bool Validate(AIContextType contextType, out string errorMessage)
  {
    // Only Chat and Dossier have dummies; any other context type throws KeyNotFoundException.
    var mergedPrompt = Merge(DummyParameters[contextType]);
    // Known tokens were replaced by their property names, so only tokens with no matching property
    // can still match here.
    var matches = MissingParametersRegex.Matches(mergedPrompt);

    if (matches.Count > 0)
    {
      var missing = new List<string>();
      
      // A token that appears twice in the prompt is listed twice.
      foreach (Match match in matches)
      {
        missing.Add(match.Groups["missing"].Value);
      }

      errorMessage = _("The following parameters cannot be used with the type '{0}':", EnumLocalizer.GetEnumDescription(contextType)) + Environment.NewLine + string.Join(", ", missing);
      return false;
    }

    errorMessage = null!;
    return true;
  }

  /// <summary>Merges the source prompt with parameters.</summary>
  public string Merge(object parameters)
  {
    return Prompt.FormatToken(parameters, parser: Parser);
  }
  
  /// <summary>
  /// Throws KeyNotFoundException for any context type that has no dummy.
  /// </summary>
  public static string GetParameterNames(AIContextType contextType) => ParameterNames[contextType];

  public string Prompt { get; }

  /// <summary>
  /// Class defining how to identify prompt parameters in 
  /// </summary>
  private class AIParameterMarkers : ITokenMarkers
  {
    private AIParameterMarkers() {}
    
    public static AIParameterMarkers Instance { get; } = new AIParameterMarkers();
    
    public string StartToken => "@(";
    public string EndToken => ")";
    /// <summary>
    /// "@@(" is the escaped form of the start marker, so it is not read as the start of a token.
    /// </summary>
    public string StartTokenEscaped => "@@(";
  }

  private class ChatDummy : ChatPromptParameters
  {
    /// <summary>
    /// The base constructor sets AllMessages to its "#(" placeholder, which the missing-parameter
    /// regex does not match.
    /// </summary>
    public ChatDummy() : base("LastMessage", new List<string> { "AllMessages" }, "CurrentMessage") {}
  }

  private class DossierDummy : DossierPromptParameters
  {
    public DossierDummy() : base("AllReceivers", "MailContent", "Me", "Sender", "Subject", "DocumentContent") {}
  }
}

#pragma warning restore CS1591 // Missing XML comment for publicly visible type or member
