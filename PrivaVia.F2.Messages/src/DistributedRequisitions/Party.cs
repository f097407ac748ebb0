/*
 * Name and email pair; the parameterless constructor leaves both null, and the other stores its
 * arguments unchecked.
 */
namespace PrivaVia.F2.Messages.DistributedRequisitions {
    public class Party {
        public string Name { get; set; }
        public string EMail { get; set; }

        public Party() { }

        public Party(string name, string email) {
            this.Name = name;
            this.EMail = email;
        }
    }
}
