/*
 * Packs a client error report: the feedback data, zipped attachment bytes and the client's local
 * time when the report was built.
 */
using System;

namespace PrivaVia.Product.F2.Common.ClientFeedback;

public class SubmitClientErrorArgs
{
    public UserFeedbackData FeedbackData { get; set; }
    public byte[] ZipContent { get; set; }
    public DateTime CurrentClientTime { get; set; }

    /// <summary>
    /// Lets serializers create an instance; normal callers use the public constructor.
    /// </summary>
    private SubmitClientErrorArgs()
    {
    } // Serialization purpos

    public SubmitClientErrorArgs(UserFeedbackData feedbackData, byte[] zipContent)
    {
        FeedbackData = feedbackData;
        ZipContent = zipContent;
        // Stamped with local time at construction, not at send time.
        CurrentClientTime = DateTime.Now;
    }
}
