using System;
using System.Xml.Serialization;

namespace PrivaVia.F2.Rest.Interface.DistributedRequisitions
{
    [XmlRoot(ElementName = "Execute", Namespace = "http://privavia.com/casefile/schema/")]
    public class ExecuteRequisitionArgs
    {
        /// <summary>
        /// The date and time that the executor reported the executed date and time.
        /// </summary>
        public DateTime ExecutedDate { get; set; }

        /// <summary>
        /// A comment that can later be seen by the recrequisition-owner or a receiver.
        /// </summary>
        public string Comment { get; set; }

        /// <summary>
        /// The party who carried out the requisition.
        /// </summary>
        public Party Executor { get; set; }

        /// <summary>
        /// Must match the current requisition version.
        /// </summary>
        public int UpdateVersion { get; set; }
    }
}
