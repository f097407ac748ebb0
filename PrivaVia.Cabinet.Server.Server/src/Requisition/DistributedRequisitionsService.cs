/*
 * Answers configuration lookups for distributed requisitions and works out which feature set
 * version to use with a remote system. Every lookup goes through the Configuration property, which
 * fetches the parser result again on each access and throws when there is none. Remote systems are
 * matched by authority name or by the host of a receiver e-mail, and a failed match throws.
 * Inboxes are matched by name, and a failed match returns null. GetCommonFeatureSetVersion
 * resolves the remote system, checks the process-wide FeatureSetManager, and when no usable entry
 * exists publishes a FeatureSetMissingEvent, at most once every 15 seconds per remote URL.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using PrivaVia.Castle;
using PrivaVia.ErrorHandling;
using PrivaVia.F2.Messages.DistributedRequisitions;
using PrivaVia.Product.F2.Common;
using PrivaVia.Cabinet.Server.Server.CurrentUser;
using log4net;
using Rebus.Bus;
using PrivaVia.Utility;
using FeatureSetVersionDTO = PrivaVia.Product.F2.Common.DistributedRequisitions.FeatureSetVersionDTO;
using GetCommonFeatureSetVersionArgs = PrivaVia.Product.F2.Common.DistributedRequisitions.GetCommonFeatureSetVersionArgs;
using static PrivaVia.Product.F2.Common.DistributedRequisitions.FeatureSetVersionDTO;

namespace PrivaVia.Cabinet.Server.Server.Requisition
{
    using DistributedRequisitionsConfigurations;

    public class DistributedRequisitionsService
    {
        /// <summary>
        /// Localizes the format strings used in exception messages.
        /// </summary>
        private static LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;
        /// <summary>
        /// Static, so shared by all instances of this service. Keyed by remote F2 REST base URL, it
        /// holds the time the last FeatureSetMissingEvent for that URL was published.
        /// </summary>
        private static ConcurrentDictionary<string,DateTime> FeatureSetMissingLastPublished = new ConcurrentDictionary<string, DateTime>();

        private DistributedRequisitionsConfigurationParser ConfigurationParser = new DistributedRequisitionsConfigurationParser();
        private LazyLoadedDependency<IBus> Bus { get; set; }

        /// <summary>
        /// Throws ApplicationException when the parser has no result, so every member below that
        /// reads Configuration can throw it.
        /// </summary>
        public DistributedRequisitionsConfiguration Configuration
        {
            get
            {
                var res = ConfigurationParser.GetResult();
                if (res == null) throw new ApplicationException("Missing distributed requisition file.");
                return res;
            }
        }

        /// <summary>
        /// Finds the user named by LocalF2UserName in the configuration and initializes the session
        /// with that user before returning it.
        /// </summary>
        public EsdhUserInfo RegisterCurrentUserFromConfigurationFile()
        {
            var esdhUserInfo = EmployeeHandler.GetCompleteUserInfo(Configuration.LocalF2UserName);
            Session.Initialize(esdhUserInfo);
            return esdhUserInfo;
        }

        public RemoteSystem LookupRemoteSystemFromAuthorityName(string authorityName)
        {
            // Case-sensitive comparison, and the first match wins. A missing match throws
            // ValidationException instead of returning null.
            var res = Configuration.RemoteSystems.Where(s => string.Compare(s.AuthorityName, authorityName) == 0)
                                                 .FirstOrDefault();

            if(res == null) throw new ValidationException(_("Could not find remote system from authority name '{0}'.", authorityName));
            return res;
        }

        public RemoteSystem LookupRemoteSystemFromReceiverEMail(string email)
        {
            // Only the host part parsed from the address is compared, case-sensitively, against
            // each remote system's HostName. A missing match throws.
            EMail em = new EMail(email);
            var res = Configuration.RemoteSystems.Where(s => string.Compare(s.HostName, em.HostName) == 0)
                                                 .FirstOrDefault();

            if (res == null) throw new ValidationException(_("The e-mail '{0}' is not recognized as a recepient for distributed requisitions.", email));
            return res;
        }

        /// <summary>
        /// Case-insensitive name match. Null is returned when no inboxes are configured or none
        /// matches.
        /// </summary>
        public Inbox LookupInboxFromName(string name)
        {
            Inbox res = null;
            if (Configuration.Inboxes?.Inboxes != null)
            {
                res = this.Configuration.Inboxes.Inboxes.Where(i => string.Compare(i.Name, name, true) == 0)
                                                        .FirstOrDefault();
            }

            return res;
        }

        /// <summary>
        /// Prefers the inbox whose name matches FallbackInbox, ignoring case, and otherwise takes
        /// the first inbox. The result is null only when the inbox list is null or empty.
        /// </summary>
        public Inbox GetFallbackInboxOrFirst()
        {
            Inbox res = null;
            if (Configuration.Inboxes?.Inboxes != null)
            {
                res = this.Configuration.Inboxes.Inboxes.Where(i => string.Compare(i.Name, Configuration.Inboxes.FallbackInbox, true) == 0)
                                                        .FirstOrDefault();

                if (res == null) res = this.Configuration.Inboxes.Inboxes.FirstOrDefault();
            }

            return res;
        }

        /// <summary>
        /// The local feature set version is 1. The common version is the lower of the partner's
        /// version and 1, for example a partner on 3 gives 1. When the partner's feature set is not
        /// known, or is stale and stale data is not accepted, an event asks for it and
        /// Missing is returned, so the caller must retry later.
        /// </summary>
        public virtual FeatureSetVersionDTO GetCommonFeatureSetVersion(GetCommonFeatureSetVersionArgs args)
        {
            var remoteSystem = LookupRemoteSystemFromReceiverEMail(args.ReceiverEMail);
            var f2RestBaseUrl = remoteSystem.F2RestBaseUrl;
            
            if(FeatureSetManager.Instance.HasFeatureSet(f2RestBaseUrl))
            {
                // Returns null for a stale entry when stale data is not accepted, which sends the
                // call on to the missing-feature-set path below.
                var featureSet = FeatureSetManager.Instance.GetFeatureSet(f2RestBaseUrl, args.AcceptStaleFeatureSet);
                if (featureSet != null)
                {
                    // The remote refusal is checked first, so an entry that refuses requisitions
                    // and also has version 0 reports DeniedByRemoteInstance.
                    if(featureSet.AcceptsRequisitions == false) return new FeatureSetVersionDTO { Status = FeatureSetStatus.DeniedByRemoteInstance };

                    // Rejects versions below 1, such as 0 or negative values.
                    if(IsAcceptableFeatureSetVersion(featureSet.FeatureSetVersion) == false) return new FeatureSetVersionDTO { Status = FeatureSetStatus.DeniedByLocalInstance };

                    var commonFeatureSetVersion = Math.Min(featureSet.FeatureSetVersion, 1);
                    return new FeatureSetVersionDTO { Status = FeatureSetStatus.Accepted, CommonFeatureSetVersion = commonFeatureSetVersion, AuthorityName = featureSet.AuthorityName };
                }
            }

            // Throttles the request per URL. After a publish at t=0s, a call at t=10s skips
            // publishing, and a call at t=16s publishes again.
            if(FeatureSetMissingLastPublished.ContainsKey(f2RestBaseUrl) == false || FeatureSetMissingLastPublished[f2RestBaseUrl] < DateTime.Now.AddSeconds(-15))
            {
                // The event carries the local version 1 along with the remote URL and OAuth2
                // client credentials taken from configuration.
                FeatureSetMissingEvent e = new FeatureSetMissingEvent
                {
                    LocalFeatureSetVersion = 1,
                    RemoteF2RestBaseUrl = f2RestBaseUrl,
                    RemoteClientId = remoteSystem.OAuth2ClientId,
                    RemoteClientSecret = remoteSystem.OAuth2ClientSecret
                };

                Bus.Instance.Advanced.SyncBus.Publish(e); // publish on the sync bus so using context doesn't expire before the bus has a change to publish it
                // The timestamp is recorded only after Publish returns, so a failed publish leaves
                // it unchanged and the next call tries again.
                FeatureSetMissingLastPublished[f2RestBaseUrl] = DateTime.Now;
            }

            // Missing is returned whether or not an event was published on this call.
            return new FeatureSetVersionDTO { Status = FeatureSetStatus.Missing };
        }

        /// <summary>
        /// Accepts any version of 1 or higher.
        /// </summary>
        public bool IsAcceptableFeatureSetVersion(int featureSetVersion)
        {
            return featureSetVersion >= 1;
        }
    }
}
