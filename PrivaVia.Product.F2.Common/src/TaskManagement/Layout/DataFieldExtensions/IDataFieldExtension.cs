/*
 * Lets a data-field extension validate itself during layout checks and report its referenced
 * field, type name, title and record membership.
 */
namespace PrivaVia.Product.F2.Common.TaskManagement.Layout.DataFieldExtensions;

public interface IDataFieldExtension
{
    void Check(CheckLayoutArgs args);

    FieldReference GetReferencedFieldName();

    string GetTypeName();

    string GetTitle();

    bool IsRecordMember { get; }
}
