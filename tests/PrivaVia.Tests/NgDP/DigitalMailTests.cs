using Dk.Digst.Digital.Post.Memolib.Model;
using PrivaVia.NgDP;
using PrivaVia.NgDP.Sending;
using Xunit;
using Memo = PrivaVia.NgDP.DigitalMail;
using File = Dk.Digst.Digital.Post.Memolib.Model.File;

namespace PrivaVia.Tests.NgDP
{
    public class DigitalMailTests
    {
        private static Memo NewMemo() => new Memo
        {
            memoVersion = "1.1",
            MessageHeader = new MessageHeader
            {
                messageUUID = "2f1e4c9a-0d3b-4a57-9c1e-5b0a6f2d8e11",
                Sender = new Sender { senderID = "12345678", idType = "CVR" },
                Recipient = new Recipient { recipientID = "0101801234" },
                ReplyData = new[] { new ReplyData { replyUUID = "a" }, new ReplyData { replyUUID = "b" } }
            },
            MessageBody = new MessageBody
            {
                MainDocument = new MainDocument { File = new[] { new File { content = new byte[] { 1, 2, 3 } } } },
                AdditionalDocument = new[] { new AdditionalDocument { File = new[] { new File { content = new byte[] { 4 } } } } }
            }
        };

        [Fact]
        public void A_memo_for_a_recipient_is_parsed_back_and_blanks_its_cpr_number_and_content()
        {
            string xml = NewMemo().SerializeToString();
            Assert.StartsWith("<?xml version=\"1.0\" encoding=\"utf-8\"?>", xml);
            Assert.DoesNotContain("encoding", NewMemo().SerializeToString(omitEncoding: true));

            var parsed = Memo.Deserialize(xml);
            Assert.Equal("0101801234", parsed.MessageHeader.Recipient.recipientID);
            Assert.Equal(new byte[] { 1, 2, 3 }, parsed.MessageBody.MainDocument.File[0].content);
            Assert.Equal(IdType.CVR, parsed.MessageHeader.Sender.GetIdType());
            Assert.Equal("b", parsed.GetReplyToMessageUUID());

            parsed.RemoveDocumentContentAndCprIds();
            Assert.NotEqual("0101801234", parsed.MessageHeader.Recipient.recipientID);
            Assert.Equal("12345678", parsed.MessageHeader.Sender.senderID);
            Assert.Empty(parsed.MessageBody.MainDocument.File[0].content);
            Assert.Empty(parsed.MessageBody.AdditionalDocument[0].File[0].content);
        }

    }
}
