/*
 * Names the extra email to delete by its Id and DocId.
 */
namespace PrivaVia.Product.F2.Common.ExtraEmails
{
    public class DeleteExtraEmailArgs
    {
        public int Id { get; set; }
        public int DocId { get; set; }
    }
}
