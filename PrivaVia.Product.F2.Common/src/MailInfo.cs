/*
 * Holds one mailbox setup: account, server, a document id and flags for checking the mailbox,
 * always using it and whether it is personal. The constructor sets every value, and the properties
 * can change them later.
 */
namespace PrivaVia.Product.F2.Common
{
  public class MailInfo
  {
    private string mailAccount;

    private string mailServer;

    private int docId;

    public string MailAccount
    {
      get { return mailAccount; }
      set { mailAccount = value; }
    }

    public string MailServer
    {
      get { return mailServer; }
      set { mailServer = value; }
    }

    public int DocId
    {
      get { return docId; }
      set { docId = value; }
    }

    public bool CheckMailBox { get; set; }

    public bool AlwaysUseMailBox { get; set; }

    public bool IsPersonalMailBox { get; set; }

    /// <summary>Initializes a new instance of the MailInfo class. </summary>
    public MailInfo(string mailAccount, string mailServer, int docId, bool checkMailBox, bool alwaysUseMailBox, bool personalMailbox)
    {
      this.mailAccount = mailAccount;
      this.mailServer = mailServer;
      this.docId = docId;
      this.CheckMailBox = checkMailBox;
      this.AlwaysUseMailBox = alwaysUseMailBox;
      this.IsPersonalMailBox = personalMailbox;
    }
  }
}
