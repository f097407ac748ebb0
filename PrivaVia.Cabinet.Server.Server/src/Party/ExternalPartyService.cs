/*
 * Manages external parties in the party registry for the current user. It looks parties up,
 * validates field values, and hands creation, update, move, deactivation, reactivation and
 * deletion to EsdhOrganization. Every public operation on an existing party first goes through
 * GetExistingExternalParty, so an unknown id or an internal party is rejected before any change.
 * Create and update run every field validator before writing anything, and the static validators
 * share ValidateLength for their maximum lengths. The current user's context is resolved lazily
 * once per instance and passed to each registry and organization call.
 */
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.Party;
using PrivaVia.Cabinet.Server.Server.Members;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Castle;
using PrivaVia.ErrorHandling;
using PrivaVia.Utility;
using log4net;
using System;
using System.Linq;
using System.Net.Mail;
using CuttingEdge.Conditions;

namespace PrivaVia.Cabinet.Server.Server.Party
{
    /// <summary>
    /// Service for creating, updating, moving, deactivating and deleting external parties
    /// </summary>
    public class ExternalPartyService
    {
        private static readonly LocalizeFormatDelegate _ = FileLocalizer.Default.Localize;
        private static readonly ILog Logger = LogManager.GetLogger(typeof(ExternalPartyService));

        private ICurrentUserInformation _currentUserInformation;

        /// <summary>
        /// Resolved on first access and cached in the backing field, so the container is consulted
        /// only once per service instance and later calls reuse the same context.
        /// </summary>
        private ICurrentUserInformation CurrentUserInformation =>
        _currentUserInformation ??= ObjectContainer.PrivaViaInstance
            .Resolve<ICurrentUserService>()
            .Context;

        public void ReactivateExternalParty(int docId)
        {
            // Throws when the id is unknown or names an internal party, so only external parties
            // reach the registry call below.
            var existingExternalParty = GetExistingExternalParty(docId);

            // Reactivating an already active party is a no-op, so repeated calls change nothing.
            if (existingExternalParty.PartyActive)
            {
                return; // already active.
            }

            var reactivateResult = EsdhOrganization.UnDeleteOrReactivate(existingExternalParty, false, CurrentUserInformation.CurrentUserInfo);
            var success = reactivateResult.Success;
            // A failed result becomes an ApplicationException carrying the party id, rather than
            // being returned to the caller.
            if (!success)
            {
                throw new ApplicationException($"Failed reactivating external party with id {existingExternalParty.DocId.Value}");
            }
        }

        public void DeactivateExternalParty(int docId)
        {
            var existingExternalParty = GetExistingExternalParty(docId);

            // Mirrors the reactivate check: an inactive party is left untouched and nothing is
            // sent to the organization layer.
            if (!existingExternalParty.PartyActive)
            {
                return;
            }

            // With deactivateOnly set the party is kept but marked inactive.
            EsdhOrganization.DeleteOrDeactivate(
                    existingExternalParty,
                    CurrentUserInformation.CurrentUserInfo,
                    deactivateOnly: true);
        }

        public DeleteOrDeactivateResultEnum DeleteExternalParty(int docId)
        {
            // Unlike deactivation there is no active check here, so active and inactive parties
            // alike go to DeleteOrDeactivate.
            var existingExternalParty = GetExistingExternalParty(docId);

            var deleteResult = EsdhOrganization.DeleteOrDeactivate(
                    existingExternalParty,
                    CurrentUserInformation.CurrentUserInfo,
                    deactivateOnly: false);
            // The result code is returned rather than thrown on, so callers decide how to treat
            // each DeleteOrDeactivateResultEnum outcome.
            return deleteResult.ResultCode;
        }

        public void UpdateExternalParty(UpdateExternalPartyArgs args)
        { 
            // A null args object throws before any lookup or validation.
            Condition.Requires(args, nameof(args)).IsNotNull();

            // Loading the party first means an unknown id or an internal party fails before any
            // field is checked.
            EsdhParty existingExternalParty = GetExistingExternalParty(args.DocId);

            // Validate everything first
            ValidateAddress1(args.Address1);
            ValidateAddress2(args.Address2);
            ValidateCity(args.City);
            ValidateContactPerson(args.ContactPerson);
            ValidateCountryCode(args.CountryCode);
            ValidateCVRCPR(args.CVRCPR);
            ValidateCVR_P(args.CVR_P);
            ValidateEMail(args.EMail);
            ValidateLocalNumber(args.LocalNumber);
            ValidateMobilePhone(args.MobilePhone);
            ValidateName(args.Name);
            ValidatePhone(args.Phone);
            ValidatePostageGroup(args.PostageGroup);
            ValidatePostalCode(args.PostalCode);
            // The party's own id is passed here, while creation passes null because no id exists
            // yet.
            ValidateSynchronizationKey(args.DocId, args.SynchronizationKey, CurrentUserInformation.CurrentUserInfo);
            ValidateTelefax(args.Telefax);
            ValidateWeb(args.Web);

            // Each field is overwritten exactly as given, so a null in args clears the stored
            // value. Only Name is required to be non-blank, and ProtectedAddress is copied without
            // any validation.
            existingExternalParty.Address1 = args.Address1;
            existingExternalParty.Address2 = args.Address2;
            existingExternalParty.City = args.City;
            existingExternalParty.ContactPerson = args.ContactPerson;
            existingExternalParty.CountryCode = args.CountryCode;
            existingExternalParty.CVRCPR = args.CVRCPR;
            existingExternalParty.CVR_P = args.CVR_P;
            existingExternalParty.EMail = args.EMail;
            // The args property LocalNumber is stored in the party's Local field.
            existingExternalParty.Local = args.LocalNumber;
            existingExternalParty.MobilePhone = args.MobilePhone;
            existingExternalParty.Name = args.Name;
            existingExternalParty.Phone = args.Phone;
            existingExternalParty.PostageGroup = args.PostageGroup;
            existingExternalParty.PostalCode = args.PostalCode;
            existingExternalParty.ProtectedAddress = args.ProtectedAddress;
            existingExternalParty.SynchronizationKey = args.SynchronizationKey;
            existingExternalParty.Telefax = args.Telefax;
            existingExternalParty.Web = args.Web;

            // Persists the changed object. IsExternal and OrganizationType are not touched on
            // update.
            EsdhOrganization.Update(existingExternalParty, CurrentUserInformation.CurrentUserInfo);
        }
        public EsdhParty CreateExternalParty(NewExternalPartyArgs args)
        {
            Condition.Requires(args, nameof(args)).IsNotNull();
            // Validate everything first
            ValidateAddress1(args.Address1);
            ValidateAddress2(args.Address2);
            ValidateCity(args.City);
            ValidateContactPerson(args.ContactPerson);
            ValidateCountryCode(args.CountryCode);
            ValidateCVRCPR(args.CVRCPR);
            ValidateCVR_P(args.CVR_P);
            ValidateEMail(args.EMail);
            ValidateLocalNumber(args.LocalNumber);
            ValidateMobilePhone(args.MobilePhone);
            ValidateName(args.Name);
            ValidatePhone(args.Phone);
            ValidatePostageGroup(args.PostageGroup);
            ValidatePostalCode(args.PostalCode);
            // Also checks edit rights. It resolves the parent from args, or from the configured
            // default location when none is given, and yields its id for Create below.
            ValidateOrganization(args.ParentOrganizationId, CurrentUserInformation.CurrentUserInfo, out var parentOrganizationId);
            ValidateSynchronizationKey(null, args.SynchronizationKey, CurrentUserInformation.CurrentUserInfo);
            ValidateTelefax(args.Telefax);
            ValidateWeb(args.Web);


            // Built only after all validators pass. IsExternal and the external organization type
            // are set here regardless of what args contains.
            var newExternalParty = new EsdhParty
            {
                Address1 = args.Address1,
                Address2 = args.Address2,
                City = args.City,
                ContactPerson = args.ContactPerson,
                CountryCode = args.CountryCode,
                CVRCPR = args.CVRCPR,
                CVR_P = args.CVR_P,
                EMail = args.EMail,
                Local = args.LocalNumber,
                IsExternal = true,
                MobilePhone = args.MobilePhone,
                Name = args.Name,
                OrganizationType = OrganizationTypeHandler.GetExternalPartyTypeName(), // to be on the safe side..
                Phone = args.Phone,
                PostageGroup = args.PostageGroup,
                PostalCode = args.PostalCode,
                ProtectedAddress = args.ProtectedAddress,
                SynchronizationKey = args.SynchronizationKey,
                Telefax = args.Telefax,
                Web = args.Web,
            };

            newExternalParty = EsdhOrganization.Create(parentOrganizationId, newExternalParty, CurrentUserInformation.CurrentUserInfo);

            // A null result, or a result without a DocId, is treated as failure.
            if (newExternalParty == null || newExternalParty.DocId == null)
                throw new ApplicationException("Party creation failed");

            // Re-reads the party by its new id, so the caller gets the registry's stored state,
            // checked again to be external.
            return GetExistingExternalParty(newExternalParty.DocId.Value);
        }

        public void MoveExternalParty(int sourceDocId, int destinationDocId)
        {
            // The source must exist and be external, or the lookup throws.
            var existingParty = GetExistingExternalParty(sourceDocId);

            //If existing party has no top party or is toplevel it can´t move
            if (!existingParty.TopPartyId.HasValue || existingParty.TopPartyId == existingParty.DocId)
                throw new ValidationException(_("An organization of this type cannot be moved."));

            // The destination is loaded directly from the registry, without
            // GetExistingExternalParty's existence and external checks.
            var destinationParty = EsdhPartyHandler.GetPartyFromPartyRegistry(destinationDocId, null, CurrentUserInformation.CurrentUserInfo,
                                                            false, false, false, false);

            //If the destination party is not private, the existing party can´t be private..
            if (existingParty.IsPrivate == false && destinationParty.IsPrivate == true)
                throw new ValidationException(_("An external party cannot be moved from global external parties to your private external parties."));

            //Check parent organizations and assert that its not being placed below itself
            var parentOrgId = (int?)destinationDocId;
            // Walks from the destination up through its external ancestors and refuses the move if
            // the source appears among them. Example: moving 10 under 20, whose parent is 10,
            // visits 20, then 10, and throws.
            EsdhParty currentParentParty = destinationParty;
            // The climb stops at the first non-external ancestor, so only the external part of the
            // chain is checked.
            while (currentParentParty != null && currentParentParty.IsExternal)
            {

                if (currentParentParty.DocId == sourceDocId)
                    throw new ValidationException(_("An organization cannot be placed below itself."));

                // A party with no parent ends the walk through the break below.
                parentOrgId = EsdhOrganization.GetParentOrgId(currentParentParty.DocId.Value);
                if (parentOrgId == null)
                    break;

                currentParentParty = EsdhPartyHandler.GetPartyFromPartyRegistry(parentOrgId.Value, null, CurrentUserInformation.CurrentUserInfo,
                                        false, false, false, false);

            }


            // Runs only after every check above has passed.
            EsdhOrganization.MoveOrganization(sourceDocId, existingParty, destinationDocId, CurrentUserInformation.CurrentUserInfo);
        }

        public EsdhParty GetExistingExternalParty(int docId)
        {
            // Raw registry lookup, which may return null.
            var existingParty = GetExternalParty(docId);

            // A null lookup becomes MissingResourceException and a non-external party becomes
            // ValidationException, both with the id in a localized message.
            if (existingParty == null)
                throw new MissingResourceException(_("Party with docid {0} not found.", docId));
            if (existingParty.IsExternal == false)
                throw new ValidationException(_("Party with docid {0} is not an external party.", docId));

            return existingParty;
        }

        /// <summary>
        /// Returns the registry result unchecked, so it can be null or an internal party. Callers
        /// that need those guarantees use GetExistingExternalParty.
        /// </summary>
        public EsdhParty GetExternalParty(int docId)
        {

            var existingParty = EsdhPartyHandler.GetPartyFromPartyRegistry(
                                                            docId, null, CurrentUserInformation.CurrentUserInfo,
                                                            false, false, false, false);

            return existingParty;
        }

        public static void ValidateCountryCode(string v)
        {
            ValidateLength(v, "CountryCode", 255);
        }

        public static void ValidateCity(string v)
        {
            ValidateLength(v, "City", 100);
        }

        public static void ValidatePostalCode(string v)
        {
            ValidateLength(v, "PostalCode", 40);
        }

        public static void ValidateCVRCPR(string p)
        {
            ValidateLength(p, "CVRCPR", 20);
        }

        public static void ValidateCVR_P(string p)
        {
            ValidateLength(p, "CVR_P", 20);
        }

        /// <summary>
        /// Checks the length first, then parses any non-empty value with MailAddress and turns a
        /// FormatException into a localized ValidationException. Null and empty values pass. For
        /// example, "abc" has no @ and is rejected, while a display-name form that MailAddress
        /// parses is accepted.
        /// </summary>
        public static void ValidateEMail(string s)
        {
            ValidateLength(s, "EMail", 100);

            if (!string.IsNullOrEmpty(s))
            {
                try
                {
                    // The parsed address is discarded; constructing it serves only as a format
                    // test.
                    var address = new MailAddress(s);
                }
                catch (FormatException)
                {
                    throw new ValidationException(_("Invalid email address: {0}", s));
                }
            }
        }

        public static void ValidatePhone(string v)
        {
            ValidateLength(v, "Phone", 50);
        }

        public static void ValidateMobilePhone(string v)
        {
            ValidateLength(v, "MobilePhone", 50);
        }

        public static void ValidateAddress1(string v)
        {
            ValidateLength(v, "Address1", 255);
        }

        public static void ValidateAddress2(string v)
        {
            ValidateLength(v, "Address2", 255);
        }

        /// <summary>
        /// Looks up the parent through GetOrganizationAsEsdhPartyIfCanEdit, using
        /// PartyAppSettings.DefaultExternalPartyLocationId when no id is given. A null result is
        /// reported as AccessDeniedException.
        /// </summary>
        public static void ValidateOrganization(int? parentOrganizationIdArg, EsdhUserInfo uinf, out int parentOrganizationId)
        {
            EsdhParty party;

            if (!parentOrganizationIdArg.HasValue)
            {
                party = EsdhPartyHandler.GetOrganizationAsEsdhPartyIfCanEdit(PartyAppSettings.DefaultExternalPartyLocationId, uinf);
            }
            else
            {
                party = EsdhPartyHandler.GetOrganizationAsEsdhPartyIfCanEdit(parentOrganizationIdArg.Value, uinf);
            }

            if (party == null)
                throw new AccessDeniedException("You are not allowed to create new units or external parties", true, true);

            // On success, the out value is taken from the found party's DocId.
            parentOrganizationId = party.DocId.Value;

        }

        /// <summary>
        /// Null, empty and whitespace-only names are rejected before the 255-character limit is
        /// checked. For example, "   " trims to empty and throws.
        /// </summary>
        public static void ValidateName(string name)
        {
            if (name == null || string.IsNullOrEmpty(name.Trim()))
                throw new ValidationException(_("The party must have a name."));
            ValidateLength(name, "Name", 255);
        }

        private static void ValidateWeb(string v)
        {
            ValidateLength(v, "Web", 100);
        }

        private static void ValidateTelefax(string v)
        {
            ValidateLength(v, "Telefax", 50);
        }

        /// <summary>
        /// Only the length is checked, up to 255 characters.
        /// </summary>
        private static void ValidateSynchronizationKey(int? docId, string v, EsdhUserInfo uinf)
        {

            ValidateLength(v, "Synchronization key", 255);
        }

        private static void ValidatePostageGroup(string v)
        {
            ValidateLength(v, "Postage Group", 100);
        }

        private static void ValidateLocalNumber(string v)
        {
            // Local allows at most 10 characters, the shortest limit in this class.
            ValidateLength(v, "Local", 10);
        }

        private static void ValidateContactPerson(string v)
        {
            ValidateLength(v, "ContactPerson", 255);
        }

        /// <summary>
        /// Null always passes; otherwise string.Length, counted in UTF-16 characters, must not
        /// exceed max. For example, a 41-character postal code against a max of 40 throws. The
        /// field name is localized and passed along with max to the exception.
        /// </summary>
        private static void ValidateLength(string value, string property, int max)
        {
            if (value != null && value.Length > max)
                throw new ValidationException(_("The field {0} must be a string with a maximum length of {1}."), _(property), max);
        }
    }
}
