using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Rebus.Extensions;
using Rebus.Messages;
using Rebus.Serialization;

namespace PrivaVia.Rebus
{
    /// <summary>
    /// The bus's message format as the messages were written for: JSON.NET with the .NET type of
    /// every object in the body, so exceptions, base-class properties and interfaces come back as
    /// the types that were sent.
    /// </summary>
    public class JsonNetSerializer : ISerializer
    {
        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings { TypeNameHandling = TypeNameHandling.All };

        public Task<TransportMessage> Serialize(Message message)
        {
            var headers = message.Headers.Clone();
            headers[Headers.ContentType] = "application/json;charset=utf-8";
            var body = Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(message.Body, Settings));
            return Task.FromResult(new TransportMessage(headers, body));
        }

        public Task<Message> Deserialize(TransportMessage transportMessage)
        {
            var body = JsonConvert.DeserializeObject(Encoding.UTF8.GetString(transportMessage.Body), Settings);
            return Task.FromResult(new Message(transportMessage.Headers.Clone(), body));
        }
    }
}
