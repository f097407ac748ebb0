/*
 * Holds XAML entries keyed by XAML type. The dictionary starts empty, so callers can add to it
 * directly.
 */
using System.Collections.Generic;

using PrivaVia.Product.F2.Common.TaskManagement;

namespace PrivaVia.Cabinet.Server.Server.TaskManagement
{
    public class RegisterXamlResult
    {
        public Dictionary<XamlType, Xaml> XamlDict { get; set; }

        public RegisterXamlResult()
        {
            XamlDict = new Dictionary<XamlType, Xaml>();
        }
    }
}
