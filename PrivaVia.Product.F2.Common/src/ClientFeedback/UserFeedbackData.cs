/*
 * Records one user feedback event, either a client error or a support request, with the staff id,
 * local time, machine name and client version. The two Build methods stamp these common fields and
 * set Type; callers fill in Subject, Message and error fields afterwards. Serialize and
 * Deserialize convert the object to and from XML text through XmlSerializerSingleton, and
 * WriteToLog writes it to a log4net logger at a level chosen by Type.
 */
using System;
using System.IO;
using System.Text;
using PrivaVia.Utility;
using log4net;

namespace PrivaVia.Product.F2.Common.ClientFeedback;

public class UserFeedbackData
{
    public int? StaffId { get; set; }

    public DateTime ClientErrorTime { get; set; }

    public RequestType Type { get; set; }

    public string Subject { get; set; }
    public string Message { get; set; }
    public string ExceptionType { get; set; }

    public string ErrorMessage { get; set; }
    public string ErrorDetails { get; set; }

    public string Hostname { get; set; }

    public string ClientVersion { get; set; }

    /// <summary>
    /// Sets Type to SupportRequest and stamps the current local time and Environment.MachineName;
    /// the text fields stay null.
    /// </summary>
    public static UserFeedbackData BuildSupportRequestData(int? staffId, string clientVersion)
    {
        return new UserFeedbackData
        {
            StaffId = staffId,
            ClientErrorTime = DateTime.Now,
            Type = RequestType.SupportRequest,
            Hostname = Environment.MachineName,
            ClientVersion = clientVersion
        };
    }

    /// <summary>
    /// Same as the support-request builder but sets Type to ClientError, which makes WriteToLog log
    /// at Error level.
    /// </summary>
    public static UserFeedbackData BuildClientErrorData(int? staffId, string clientVersion)
    {
        return new UserFeedbackData
        {
            StaffId = staffId,
            ClientErrorTime = DateTime.Now,
            Type = RequestType.ClientError,
            Hostname = Environment.MachineName,
            ClientVersion = clientVersion
        };
    }
        
    public string Serialize()
    {
        using (var writer = new StringWriter())
        {
            // Writes this instance as XML into the in-memory writer, whose content is then
            // returned as a string.
            XmlSerializerSingleton.Serialize(writer, this);
            return writer.ToString();
        }
    }

    public void WriteToLog(ILog logger)
    {
        // Support requests log only Subject and Message at Info level; ErrorMessage and
        // ErrorDetails are left out.
        if (Type == RequestType.SupportRequest)
        {
            logger.Info("Recorded support request. Subject=" + Subject + ", Message=" + Message);
        }
        else
        {
            // Every other type logs at Error level, with ErrorMessage and ErrorDetails each on its
            // own line after the subject line; null values add empty lines.
            var infoString = new StringBuilder();
            infoString.AppendLine($"Recorded client error. Subject={Subject}, Message={Message}");
            infoString.AppendLine(ErrorMessage);
            infoString.AppendLine(ErrorDetails);
            logger.Error(infoString.ToString());
        }
    }

    public static UserFeedbackData Deserialize(string s)
    {
        try
        {
            using (var reader = new StringReader(s))
            {
                return (UserFeedbackData) XmlSerializerSingleton.Deserialize(typeof(UserFeedbackData), reader); 
            }
        }
        catch (Exception)
        {
            // Any failure, including null input, which makes StringReader throw, or malformed XML,
            // yields null, so callers must check for null.
            return null;
        }
    }

    public enum RequestType
    {
        ClientError,
        SupportRequest
    }
}
