/*
 * Holds one error as an optional formatted message plus a list of property errors, and renders
 * both into a single line of text. The constructors that take a single PropertyError or none build
 * a fresh list. The list-taking constructor stores the caller's list reference as given, so later
 * changes to that list show up here.
 */
using System;
using System.Collections.Generic;
using PrivaVia.StringUtility;

namespace PrivaVia.ErrorHandling
{
    /// <summary>
    /// Represents an error, potentially related to one or more properties.
    /// Includes an error message of type FormatedString. This makes it
    /// possible for message properties to be localized just-in-time to the
    /// current thread language.
    /// </summary>
    [Serializable]
    public class Error
    {
        private List<PropertyError> _propertyErrors;
        private FormatedString _message;
        public virtual FormatedString Message
        {
            get { return _message; }
            set { _message = value; }
        }

        public virtual List<PropertyError> PropertyErrors
        {
            get { return _propertyErrors; }
            set { _propertyErrors = value; }
        }

        public Error(FormatedString message)
        {
            Message = message;
            PropertyErrors = new List<PropertyError>();
        }

        /// <summary>
        /// Message stays null here, so ToString falls back to the property errors alone.
        /// </summary>
        public Error(PropertyError propertyError)
        {
            Message = null;
            PropertyErrors = new List<PropertyError>();
            PropertyErrors.Add(propertyError);
        }

        public Error(FormatedString message, PropertyError propertyError){
            Message = message;
            PropertyErrors = new List<PropertyError>();
            PropertyErrors.Add(propertyError);
        }

        public Error(FormatedString message, List<PropertyError> propertyErrors){
            Message = message;
            PropertyErrors = propertyErrors;
        }

        /// <summary>
        /// When the joined property-error text is non-empty, it is appended in parentheses after
        /// the message, or used on its own if the message text is empty. For example, message "Bad
        /// input" and joined text "Name" give "Bad input (Name)". An empty join leaves the message
        /// text unchanged.
        /// </summary>
        public override string ToString(){
            string str = Message != null ? Message.ToString() : "";
            string propErrorStr = PrivaVia.StringUtility.Utility.Join(", ", this.PropertyErrors);
            if (propErrorStr.Length > 0){
                if (str.Length > 0) str += " (" + propErrorStr + ")";
                else str = propErrorStr;
            }
            return str;
        }
    }
}
