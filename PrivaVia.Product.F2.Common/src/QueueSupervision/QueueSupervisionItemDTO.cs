/*
 * Row for the queue supervision view: a queue type with its title, description, queued action
 * count and first and latest occurrence times. Identity for ICollectionViewItemIdentifier uses
 * only the title, the count and the queue type.
 */
using System;

namespace PrivaVia.Product.F2.Common.QueueSupervision
{
    public class QueueSupervisionItemDTO : ICollectionViewItemIdentifier
    {
        public string Title { get; set; }
        public string Description { get; set; }
        public int NumberOfQueuedActions { get; set; }
        public QueueSupervisionType QueueType { get; set; }
        public DateTime? FirstOccurence { get; set; }
        public DateTime? LatestOccurence { get; set; }

        public QueueSupervisionItemDTO()
        {
        }

        public QueueSupervisionItemDTO(string title, string description, int numberOfQueuedActions, QueueSupervisionType queueType, DateTime? firstOccurence, DateTime? latestOccurence)
        {
            Title = title;
            Description = description;
            NumberOfQueuedActions = numberOfQueuedActions;
            QueueType = queueType;
            FirstOccurence = firstOccurence;
            LatestOccurence = latestOccurence;
        }

        /// <summary>
        /// Description and both dates are ignored, so two rows that differ only in LatestOccurence
        /// compare equal, while a count going from 3 to 4 makes them different.
        /// </summary>
        public bool AreEqual(ICollectionViewItemIdentifier obj)
        {
            if (obj is QueueSupervisionItemDTO other)
            {
                return this.Title == other.Title && this.NumberOfQueuedActions == other.NumberOfQueuedActions && this.QueueType == other.QueueType;
            }
            return false;
        }
 
        /// <summary>
        /// Hashes the same three fields that AreEqual compares, so equal rows give equal
        /// identifiers.
        /// </summary>
        public int GetIdentifier() => (Title, NumberOfQueuedActions, QueueType).GetHashCode();
    }
}
