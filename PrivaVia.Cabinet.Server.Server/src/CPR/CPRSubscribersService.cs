using System.Collections.Generic;
using PrivaVia.CPR;
using PrivaVia.Product.F2.Common;
using log4net;

namespace PrivaVia.Cabinet.Server.Server.CPR
{
    public class CPRSubscribersService
    {
        private CPRSubscribersHandler handler;

        private readonly ILog logger;

        public CPRSubscribersService()
        {
            handler = new CPRSubscribersHandler();
            logger = LogManager.GetLogger(typeof(CPRSubscribersService));
        }

        /// <summary>
        /// Insert a party into CPRSubscribers if it does not already exist
        /// </summary>
        public void InsertCPRSubscriber(EsdhParty party)
        {
            // A party is stored only if it is non-null, has a DocId, and has a non-empty CPR that
            // passes IsValidCprNumber. Otherwise only an error is logged, so callers get no signal
            // of the rejection.
            if (party != null && party.DocId.HasValue && !string.IsNullOrEmpty(party.CVRCPR) && CPRCVRUtility.IsValidCprNumber(party.CVRCPR))
                handler.InsertCPRSubscriber(party.DocId.Value, party.CVRCPR);
            else logger.Error("Attempted to insert a party into CPRSubscribers without a valid Doc Id or CPR number");
        }

        /// <summary>
        /// Insert a list of parties into CPRSubscribers if they do not already exist
        /// </summary>
        public void InsertCPRSubscribers(List<EsdhParty> parties)
        {
            // A null list throws. Null entries are skipped by InsertCPRSubscriber, which logs them
            // instead.
            foreach (var party in parties)
            {
                InsertCPRSubscriber(party);
            }
        }

        /// <summary>
        /// Delete a party from CPRSubscribers if it already exists
        /// </summary>
        public void DeleteCPRSubscriber(EsdhParty party)
        {
            // Removal needs only the DocId; the CPR number on the party is not checked.
            if (party != null && party.DocId.HasValue)
                handler.DeleteCPRSubscriber(party.DocId.Value);
            else logger.Error("Attempted to delete a party from CPRSubscribers without a valid Doc Id");
        }

        /// <summary>
        /// Delete a list of parties from CPRSubscribers if they already exist
        /// </summary>
        public void DeleteCPRSubscribers(List<EsdhParty> parties)
        {
            foreach (var party in parties)
            {
                DeleteCPRSubscriber(party);
            }
        }

        /// <summary>
        /// Extracts all CPR numbers from the CPR subscribers
        /// </summary>
        public HashSet<string> ExtractCPRNumbersFromCPRSubscribers()
        {
            var cprNumbers = new HashSet<string>();
            var cprSubscribers = handler.ExtractCPRSubscribers();

            foreach (var cprSubscriber in cprSubscribers)
            {
                // Hyphens are stripped again so the output has one form even if stored values
                // vary. Two parties with the same CPR number produce only one entry in the set.
                cprNumbers.Add(CPRUtility.StripCPRHyphen(cprSubscriber.CPRNumber));
            }
            return cprNumbers;
        }

        /// <summary>
        /// Check if CPR number is in CPRSubscribers
        /// </summary>
        public bool PartyIsCPRSubscriber(EsdhParty party)
        {
            // A null party, or one without a DocId, reports false rather than throwing.
            if (party != null && party.DocId.HasValue)
                return handler.PartyIsCPRSubscriber(party.DocId.Value);

            return false;
        }
    }
}
