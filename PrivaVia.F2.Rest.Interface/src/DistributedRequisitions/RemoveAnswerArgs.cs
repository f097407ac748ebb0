/*
 * Body for removing an answer, carrying only an update version number.
 */
using System.Xml.Serialization;

namespace PrivaVia.F2.Rest.Interface.DistributedRequisitions
{
    public class RemoveAnswerArgs
    {
        public int UpdateVersion { get; set; }
    }
}
