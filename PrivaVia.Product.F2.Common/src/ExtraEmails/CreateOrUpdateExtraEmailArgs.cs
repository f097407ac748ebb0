/*
 * Request to create or change an extra email entry identified by Id and DocId. It carries the
 * address, name, account, server and four boolean settings.
 */
namespace PrivaVia.Product.F2.Common.ExtraEmails;

public class CreateOrUpdateExtraEmailArgs {

    public int Id { get; set; }
    public int DocId { get; set; }

    public string Email { get; set; }
    public string Name { get; set; }

    public string Account { get; set; }
    public string Server { get; set; }
    public bool Fetch { get; set; }
    public bool CanSendFrom { get; set; }
    public bool AlwaysUseMailbox { get; set; }
    public bool ReplyFromExtraEmail { get; set; }

}
