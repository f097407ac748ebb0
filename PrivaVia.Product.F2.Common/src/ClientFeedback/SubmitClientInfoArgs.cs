/*
 * Pairs feedback data with the client info as a JSON string. Both properties are get-only and are
 * set by the two-argument constructor.
 */
using System;

namespace PrivaVia.Product.F2.Common.ClientFeedback;

public class SubmitClientInfoArgs
{
    public UserFeedbackData FeedbackData { get; }
        
    public string ClientInfoJson { get; }

    public SubmitClientInfoArgs(UserFeedbackData feedbackData, string clientInfoJson)
    {
        FeedbackData = feedbackData;
        ClientInfoJson = clientInfoJson;
    }
        
    /// <summary>
    /// Only used for serialization!
    /// </summary>
    [Obsolete("Only used for serialization!")]
    public SubmitClientInfoArgs()
    {
            
    }
}
