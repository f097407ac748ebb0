/*
 * Reports failed configuration validation. The error list and the truncation flag are kept in
 * Exception.Data under fixed keys rather than in fields. The Errors setter keeps at most
 * MaxMessagesPerSoap entries and raises the flag when it cuts. Message is rebuilt from the stored
 * list on each read.
 */
using PrivaVia.Utility.StringExtensions;
using System;
using System.Collections.Generic;
using System.Linq;

namespace CPort.Domain.Exceptions
{
    [Serializable]
    public class ConfigurationValidationException : Exception
    {
        private const int MaxMessagesPerSoap = 20;
        private const string MessageIsTruncatedKey = "MessageIsTruncated";
        private const string ConfigurationValidationErrorsKey = "ConfigurationValidationErrors";

        public bool MessageIsTruncated
        {
            get
            {
                // Gives false when the key is missing or holds a non-bool value.
                return (Data[MessageIsTruncatedKey] as bool?) ?? false;
            }
            set
            {
                Data[MessageIsTruncatedKey] = value;
            }
        }

        public List<string> Errors
        {
            get
            {
                return Data[ConfigurationValidationErrorsKey] as List<string> ?? new List<string>(0);
            }
            set
            {
                // For example, 25 errors set the flag and keep the first 20, while exactly 20 keep
                // all of them and leave the flag false.
                if (value.Count > MaxMessagesPerSoap) MessageIsTruncated = true;
                Data[ConfigurationValidationErrorsKey] = value.Take(MaxMessagesPerSoap).ToList();
            }
        }

        public ConfigurationValidationException(List<string> errors) : base(string.Empty)
        {
            Errors = errors;
        }

        public override string Message => GetValidationErrorMessage();

        private string GetValidationErrorMessage()
        {
            var message = string.Join(Environment.NewLine + Environment.NewLine, Errors);
            if (Errors.Count > MaxMessagesPerSoap) message.AppendTwoLines("[...]");

            return message;
        }
    }
}
