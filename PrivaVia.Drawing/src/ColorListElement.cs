/*
 * Pairs a color's hex string with a name, storing both exactly as given, without validation or
 * conversion.
 */
using System.Numerics;

namespace PrivaVia.Drawing
{
    public class ColorListElement
    {


        private string _hexColor;
        private string _name;

        public string HexColor { get => _hexColor; set => _hexColor = value; }
        public string Name { get => _name; set => _name = value; }


        /// <summary>
        /// Null or malformed arguments are kept unchanged.
        /// </summary>
        public ColorListElement(string hex,string name)
        {

            HexColor = hex;
            Name = name;
        }
        


    }
}
