/*
 * Name and e-mail pair: the parameterless constructor leaves both null, while the other sets both
 * directly.
 */
namespace PrivaVia.F2.DistributedRequisitions.Messages {
    public class Party {
        public string Name { get; set; }
        public string EMail { get; set; }

        public Party() {
        }

        public Party(string name, string email) {
            Name = name;
            EMail = email;
        }
    }
}
