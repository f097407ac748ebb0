using System.Configuration;

namespace PrivaVia.Pdf.Common.Configuration
{
    /// <summary>
    /// A PdfApplication named as a secondary application of another, tried in Order.
    /// </summary>
    public class SecondaryApplication : ConfigurationElement
    {
        [ConfigurationProperty("Name", IsRequired = true)]
        public string Name
        {
            get { return this["Name"] as string; }
        }

        [ConfigurationProperty("Order", IsRequired = false, DefaultValue = 1)]
        public int Order
        {
            get { return (int)this["Order"]; }
        }
    }
}
