/*
 * Two XAML parts, Header and Body; Header has value zero and is the default.
 */
namespace PrivaVia.Product.F2.Common.TaskManagement;

public enum XamlType
{
    Header,
    Body
}
