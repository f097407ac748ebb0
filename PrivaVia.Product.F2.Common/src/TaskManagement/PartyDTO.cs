/*
 * Holds a party's contact data and renders it with ToString as text, one non-empty field per line.
 */
using System;

namespace PrivaVia.Product.F2.Common.TaskManagement
{
    public class PartyDTO
    {
        public string CPRCVR { get; set; }
        public string Name { get; set; }
        public string Address1 { get; set; }
        public string Address2 { get; set; }
        public string CityZip { get; set; }
        public string PhoneNumber { get; set; }

        public override string ToString()
        {
            var result = "";
            result = Concat(CPRCVR, result, "CPR/CVR: ");
            result = Concat(Name, result);
            result = Concat(Address1, result);
            result = Concat(Address2, result);
            result = Concat(CityZip, result);
            result = Concat(PhoneNumber, result, "Tlf: ");
            return result;
        }

        /// <summary>
        /// Returns output unchanged for null or empty text, and adds a newline only between fields,
        /// so there is no leading or trailing newline. For example, only Name A and PhoneNumber 1
        /// give A, a newline, then Tlf: 1.
        /// </summary>
        private string Concat(string text, String output, string prefix = "")
        {
            if (string.IsNullOrEmpty(text))
                return output;
            if (output.Length > 0)
                output += "\n";
            output = output + prefix + text;
            return output;
        }
    }
}
