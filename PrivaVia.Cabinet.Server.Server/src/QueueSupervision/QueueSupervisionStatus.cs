/*
 * Holds one immutable row of queue state built by QueueSupervisionHandler: name, description,
 * entry count, whether it came from input or error tables, and earliest and latest times. ToDTO
 * turns it into the transfer object that QueueSupervisionService returns.
 */
using PrivaVia.Product.F2.Common.QueueSupervision;
using System;

namespace PrivaVia.Cabinet.Server.Server.QueueSupervision
{
    public class QueueSupervisionStatus
    {
        public string Title { get; }
        public string Description { get; }
        public int NumberOfQueuedItems { get; }
        public QueueSupervisionType Type { get; }
        public DateTime? FirstOccurence { get; }
        public DateTime? LatestOccurence { get; }

        public QueueSupervisionStatus(
            string title, 
            string description, 
            int numberOfQueuedItems, 
            QueueSupervisionType type, 
            DateTime? firstOccurence,
            DateTime? latestOccurence
        )
        {
            Title = title;
            Description = description;
            NumberOfQueuedItems = numberOfQueuedItems;
            Type = type;
            FirstOccurence = firstOccurence;
            LatestOccurence = latestOccurence;
        }

        /// <summary>
        /// Copies the six values one to one, in constructor order, into the item DTO.
        /// </summary>
        internal QueueSupervisionItemDTO ToDTO()
        {
            return new QueueSupervisionItemDTO(
                Title, 
                Description,    
                NumberOfQueuedItems,
                Type,
                FirstOccurence, 
                LatestOccurence
            );
        }
    }
}
