/*
 * Describes an external validator: its name, payload format, input map, reaction, URL,
 * authorization mode with secret, and receiver. IsValid checks only that the instance exists and
 * that Name is not blank, so URL, inputs and the other settings are never checked. ValidOrNull
 * returns the same instance or null.
 */
using PrivaVia.F2.SelfService.Common.DataTypes;
using System.Collections.Generic;

namespace PrivaVia.F2.SelfService.Common.ExternalValidators
{
    public class ExternalValidator
    {
        public string Name { get; set; }
        public FormatType Format { get; set; }
        public Dictionary<string, string> Inputs { get; set; }
        public ReactionType Reaction { get; set; }
        public string Url { get; set; }
        public string Secret { get; set; }
        public string Receiver { get; set; }
        public AuthorizationModeType AuthorizationMode { get; set; }
        public enum AuthorizationModeType
        {
            PlainText,
            JWT
        }

        public static bool IsValid(ExternalValidator ev)
        {
            return ev != null && !string.IsNullOrWhiteSpace(ev.Name);
        }

        /// <summary>
        /// Defaults to multipart form data, Warning and PlainText, with every string and Inputs
        /// null, so a default instance fails IsValid.
        /// </summary>
        public ExternalValidator() : this(null, FormatType.MultipartFormData, null, ReactionType.Warning, null, AuthorizationModeType.PlainText, null, null)
        {
        }

        /// <summary>
        /// The parameter order differs from the property order: authorization mode comes before
        /// secret and receiver.
        /// </summary>
        public ExternalValidator(string name, FormatType format, Dictionary<string, string> inputs, ReactionType reaction, string url, AuthorizationModeType authorizationMode, string secret, string receiver)
        {
            Name = name;
            Format = format;
            Inputs = inputs;
            Reaction = reaction;
            Url = url;
            AuthorizationMode = authorizationMode;
            Secret = secret;
            Receiver = receiver;
        }

        public static ExternalValidator ValidOrNull(ExternalValidator ev)
        {
            return IsValid(ev) ? ev : null;
        }
    }
}
