/*
 * Parameter objects whose string properties fill the @(Name) tokens of a prompt. The empty base,
 * through XmlInclude, lets a request typed to the base carry either subclass through
 * XmlSerializer. Dossier parameters are plain strings. Chat parameters keep the history as a list,
 * which the merger's reflection skips, and build the AllMessages text from it within a length
 * budget.
 */
namespace PrivaVia.Product.F2.Common.CAI.Parameters;

using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

#pragma warning disable CS1591 // Missing XML comment for publicly visible type or member

[XmlInclude(typeof(ChatPromptParameters))]
[XmlInclude(typeof(DossierPromptParameters))]
public class CAIPromptParameters
{}

public class DossierPromptParameters : CAIPromptParameters
{
  [Obsolete("For serialization purposes only")]
  public DossierPromptParameters() {}

  public DossierPromptParameters(string allReceivers, string mailContent, string me, string sender, string subject, string documentContent)
  {
    AllReceivers = allReceivers;
    MailContent = mailContent;
    Me = me;
    Sender = sender;
    Subject = subject;
    DocumentContent = documentContent;
  }

  public string AllReceivers { get; set; }

  public string MailContent { get; set; }

  public string Me { get; set; }

  public string Sender { get; set; }

  public string Subject { get; set; }

  public string DocumentContent { get; set; }
}

public class ChatPromptParameters : CAIPromptParameters
{
  public const string AllMessagesPlaceHolder = "#(AllMessagesTemp)";
  
  [Obsolete("For serialization purposes only")]
  public ChatPromptParameters() {}

  public ChatPromptParameters(string lastMessage, List<string> allMessagesNewestFirst, string currentMessage)
  {
    LastMessage = lastMessage;
    AllMessagesNewestFirst = allMessagesNewestFirst;
    CurrentMessage = currentMessage;

    // AllMessages starts as a placeholder that uses #( rather than the @( token marker, so merging
    // leaves it in the text untouched and it is not reported as a missing parameter.
    AllMessages = AllMessagesPlaceHolder;
  }

  public List<string> AllMessagesNewestFirst { get; set; }

  public string LastMessage { get; set; }

  public string AllMessages { get; set; }

  public string CurrentMessage { get; set; }

  /// <summary>
  /// Generates the <see cref="AllMessages"/> property based on if the .ToString() of the messages are longer than the available length
  /// based on the combined length of the prompt, max token size perf model, and response margin.
  /// </summary>
  public void GenerateAllMessages(int availableLength)
  {
    // Keeps the newest messages while their summed string.Length stays within availableLength and
    // stops at the first that would exceed it; popping the stack then joins the kept ones oldest
    // first with no separator. E.g. limit 10, newest first "abcd", "efghij", "k": totals 4, then
    // 10, then 11 exceeds, giving "efghijabcd".
    int currentLength = 0;
    var stringBuilder = new System.Text.StringBuilder();
    var messages = new Stack<string>();

    foreach (var message in AllMessagesNewestFirst)
    {
      if (currentLength + message.Length > availableLength)
        break;

      messages.Push(message);
      currentLength += message.Length;
    }

    while (messages.Any())
    {
      stringBuilder.Append(messages.Pop());
    }

    AllMessages = stringBuilder.ToString();
  }
  
}

#pragma warning restore CS1591 // Missing XML comment for publicly visible type or member
