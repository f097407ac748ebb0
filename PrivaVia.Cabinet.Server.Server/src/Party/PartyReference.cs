/*
 * Defines a lightweight reference to a party that can be passed between servers and resolved to a
 * full party later. Static factories pick one private subclass by identifying data: an existing
 * party, an e-mail with an optional name, a login, a party number, or a CVR/CPR number. Most
 * factories resolve the current user when the reference is created and store it, so a later lookup
 * runs with that user. Each subclass resolves the party on demand through the party handler and
 * caches the result. Each subclass also finds a user id with its own query on active users.
 * GetEsdhParty hands out a new party object built from the cached one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PrivaVia.Castle;
using PrivaVia.Database;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Utility;
using PrivaVia.Cabinet.Server.Server.F2;
using CuttingEdge.Conditions;

namespace PrivaVia.Cabinet.Server.Server.Party
{
    /// <summary>
    /// Used to reference a party during communication among servers. Does not
    /// hold party information directly, but a reference to it so it can be
    /// queried later.
    /// </summary>
    public abstract class PartyReference
    {
        /// <summary>
        /// Localization delegate shared by all subclasses for display titles. It is assigned once,
        /// in the static constructor, before any reference is used.
        /// </summary>
        protected static LocalizeFormatDelegate _;

        static PartyReference()
        {
            _ = FileLocalizer.Default.Localize;
        }

        /// <summary>
        /// Used by a server to retrieve the party information. Never on a
        /// server after retrieving the authorization.
        /// </summary>
        public abstract EsdhParty GetEsdhParty();

        /// <summary>
        /// If referenced party is a user in F2, return its doc Id, otherwise
        /// return null.
        /// </summary>
        public abstract int? GetUserDocId();

        /// <summary>
        /// Displayable title of a party on the client.
        /// </summary>
        public abstract string DisplayTitle();

        /// <summary>
        /// Creates an EmailParty reference from the passed email and display name.
        /// </summary>
        public static PartyReference FromNameEMail(string name, string email)
        {
            return FromNameEMail(name, email, null);
        }

        /// <summary>
        /// Creates an EmailParty reference from the passed email and display name
        /// and optionally organization number.
        /// </summary>
        public static PartyReference FromNameEMail(string name, string email, int? organizationNo)
        {
            // The current user is read now, not at lookup time, so a later GetEsdhParty runs on
            // behalf of whoever created the reference.
            return new EMailPartyReference(name, email, organizationNo, ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>().Context.CurrentUserInfo);
        }

        /// <summary>
        /// Creates an party reference from the passed esdh party.
        /// </summary>
        public static PartyReference FromEsdhParty(EsdhParty party)
        {
            return new EsdhPartyReference(party);
        }

        /// <summary>
        /// Returns the party reference of the user represented by the passed UserInfo.
        /// </summary>
        public static PartyReference FromUserInfo(EsdhUserInfo partyUser)
        {
            // OrganizationId must be set, because reading .Value on a null value throws
            // InvalidOperationException. Unlike the other factories, the party is loaded right
            // away and wrapped.
            var party = EsdhPartyHandler.GetUserAsEsdhParty(partyUser.OrganizationId.Value, UserHandler.GetUserId(partyUser), ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>().Context.CurrentUserInfo, false, false);
            return FromEsdhParty(party);
        }

        /// <summary>
        /// Creates an login party reference from the passed login.
        /// </summary>
        public static PartyReference FromLogin(string login)
        {
            return FromLogin(login, null);
        }

        /// <summary>
        /// Creates an login party reference from the passed login.
        /// </summary>
        public static PartyReference FromLogin(string login, int? organizationNo)
        {
            return new LoginPartyReference(login, organizationNo, ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>().Context.CurrentUserInfo);
        }

        /// <summary>
        /// Creates an email party reference from the passed email.
        /// </summary>
        public static PartyReference FromEMail(string email)
        {
            return FromEMail(email, null);
        }

        /// <summary>
        /// Creates an email party reference from the passed email and organizationNo.
        /// </summary>
        public static PartyReference FromEMail(string email, int? organizationNo)
        {
            return new EMailPartyReference(email, organizationNo, ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>().Context.CurrentUserInfo);
        }

        /// <summary>
        /// The address is taken from the EMail value's string form.
        /// </summary>
        public static PartyReference FromEMail(EMail email)
        {
            return FromEMail(email.ToString());
        }

        public static List<PartyReference> FromEMails(List<string> emails)
        {
            // One reference per entry, in the same order. No lookup happens until a reference is
            // resolved.
            var result = emails.Select(p => FromEMail(p)).ToList();
            return result;
        }

        public static List<PartyReference> FromEMails(string emails)
        {

            var emailSp = emails.Split(new string[] { ",", ";" }, StringSplitOptions.RemoveEmptyEntries);
            var result = emailSp.Select(email => FromEMail(email)).ToList();
            return result;
        }

        /// <summary>
        /// Creates a cvr/cpr link reference from the passed CVR/CPR and optional pnumber.
        /// </summary>
        public static PartyReference FromCVRCPR(string cvrcpr, string cvrp)
        {
            return new CVRCPRPartyReference(cvrcpr, cvrp, ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>().Context.CurrentUserInfo);
        }

        public static PartyReference FromPartyNumber(
            int partyNumber, int? organizationNumber, PartyReferenceKind kind)
        {
            // No type id is given, so the resolved party keeps whatever dossier party type the
            // lookup returns.
            return new NumberPartyReference(
                partyNumber,
                organizationNumber,
                null,
                ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>().Context.CurrentUserInfo,
                kind);
        }

        public static PartyReference FromPartyNumber(
            int partyNumber, int? organizationNumber, string partyType, PartyReferenceKind kind)
        {
            DossierPartyTypeHandler partyTypeHandler = new DossierPartyTypeHandler();
            // The text is matched first as an active type's external id, then as an active type's
            // title. If neither matches, typeId stays null and the resolved party isn't retyped.
            var type = partyTypeHandler.GetActivePartyTypeByExternalId(partyType) ??
                       partyTypeHandler.GetActivePartyTypeByTitle(partyType);
            int? typeId = type?.Id;

            return new NumberPartyReference(
                partyNumber,
                organizationNumber,
                typeId,
                ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>().Context.CurrentUserInfo,
                kind);
        }

        public enum PartyReferenceKind
        {
            /// <summary>
            /// Handler will see if the referenced party is an organization, which can
            /// only be done in this specific organizations. And if not, it will 
            /// search in unassigned parties as well. Used when creating new parties
            /// and assigning parties.
            /// </summary>
            WithOrganization,
            /// <summary>
            /// Find any party (but not an organization if it has the same number with
            /// an individual).
            /// </summary>
            OnlyPerson
        }

        // -----------------------------------------------------------------
        //   PRIVATE CLASSES
        // -----------------------------------------------------------------

        class EsdhPartyReference : PartyReference
        {
            EsdhParty Party { get; set; }

            public EsdhPartyReference(EsdhParty party)
            {
                // Rejects null at construction, so Party is set for the life of the reference.
                Party = party ?? throw new ArgumentNullException("Party");
            }

            public override EsdhParty GetEsdhParty()
            {
                // Each call returns a new EsdhParty built from the held one, so callers never
                // receive the held instance itself.
                return new EsdhParty(Party);
            }

            public override int? GetUserDocId()
            {
                // Returns null when the party has no DocId.
                return Party.DocId;
            }

            public override string ToString()
            {
                if (Party == null) return "EsdhPartyReference(Party=null)";
                string docId = !(Party.DocId.HasValue) ? "null" : Party.DocId.Value.ToString();
                return "EsdhPartyReference(Party.DocId=" + docId + ")";
            }

            public override string DisplayTitle()
            {
                return Party != null ? Party.DisplayTitle : _("unknown party");
            }
        }

        class EMailPartyReference : PartyReference
        {
            /// <summary>
            /// Captured from the factory and passed to the handler on lookup.
            /// </summary>
            EsdhUserInfo CurrentUser { get; set; }

            /// <summary>
            /// Caches the looked-up party. It stays null while lookups find nothing, so every later
            /// call tries again.
            /// </summary>
            EsdhParty Party { get; set; }

            public string EMail { get; private set; }
            public string Name { get; private set; }
            public int? OrganizationNo { get; set; }

            /// <summary>
            /// Leaves Name null. This is the path FromEMail uses.
            /// </summary>
            public EMailPartyReference(string email, EsdhUserInfo uinf) : this(null, email, uinf)
            {
            }

            public EMailPartyReference(string email, int? organizationNo, EsdhUserInfo uinf)
                : this(email, uinf)
            {
                OrganizationNo = organizationNo;
            }
            public EMailPartyReference(string name, string email, EsdhUserInfo uinf)
            {
                EMail = email;
                Name = name;
                CurrentUser = uinf;
            }

            public EMailPartyReference(string name, string email,
                int? organizationNo, EsdhUserInfo uinf)
                : this(name, email, uinf)
            {
                OrganizationNo = organizationNo;
            }

            /// <summary>
            /// Looks up only while nothing is cached. With no name, it calls
            /// GetPartyFromEmailAndName with the address and organization number. With a name, it
            /// calls GetPartyFromEmail with address, name, organization number and three flags. A
            /// failed lookup returns null rather than throwing.
            /// </summary>
            public override EsdhParty GetEsdhParty()
            {
                if (Party == null)
                {
                    if (Name == null)
                    {
                        Party = EsdhPartyHandler.GetPartyFromEmailAndName(
                            EMail,
                            OrganizationNo,
                            CurrentUser
                        );
                    }
                    else
                    {
                        Party = EsdhPartyHandler.GetPartyFromEmail(
                            EMail, Name,
                            OrganizationNo,
                            true, true, false,
                            CurrentUser
                        );
                    }
                }
                return Party != null
                    ? new EsdhParty(Party)
                    : null;
            }

            public override int? GetUserDocId()
            {
                // Finds active users whose e-mail column equals EMail, joining Employees to User
                // by staff id. The address goes in as a parameter, not pasted into the SQL text.
                var sql = @"
select [User].[userId]
from [Employees]
join [User] on [User].[StaffId] = [Employees].[staffid]
where [userEMail] = @email and [User].[docActive] = 1
";

                DBHandler dbh = new DBHandler();
                var cmd = dbh.BuildCommand(sql);
                cmd.Parameters.AddWithValue("@email", EMail);
                var result = dbh.SqlQuery(cmd);
                var table = result.Tables[0];

                // No match gives null. With AllowSameEmailForMultipleParties on, the first row
                // wins even when several users share the address. Otherwise more than one match
                // gives null.
                if (table.Rows.Count == 0) return null;
                if ((bool)EsdhPartyAppSettings.AllowSameEmailForMultipleParties)
                    return (int)table.Rows[0][0];
                if (table.Rows.Count > 1) return null;
                return (int)table.Rows[0][0];
            }

            public override string ToString()
            {
                var orgNoStr = !OrganizationNo.HasValue ? "null" : OrganizationNo.Value.ToString();
                return
                    $"EMailPartyReference(EMail={(EMail ?? "null")}, Name={(Name ?? "null")}, OrganizationNo={orgNoStr})";
            }

            public override string DisplayTitle()
            {
                // Prefers the address over the name, so a reference with both shows its e-mail.
                return EMail ?? Name ?? _("party without name and email");
            }
        }

        class LoginPartyReference : PartyReference
        {
            EsdhUserInfo CurrentUser { get; set; }

            EsdhParty Party { get; set; }

            public string Login { get; private set; }
            public int? OrganizationNo { get; private set; }

            public LoginPartyReference(string login, EsdhUserInfo uinf)
                : this(login, null, uinf)
            {
            }

            public LoginPartyReference(string login, int? organizationNo, EsdhUserInfo uinf)
            {
                // A null or empty login fails here, at construction, rather than at lookup time.
                Condition.Requires(login, "login").IsNotNullOrEmpty();
                Login = login;
                OrganizationNo = organizationNo;
                CurrentUser = uinf;
            }

            public override EsdhParty GetEsdhParty()
            {
                // Unlike the e-mail and CVR/CPR references, an unknown login is an error. It
                // throws MissingResourceException naming the login, and nothing is cached.
                if (Party == null)
                {
                    Party = EsdhPartyHandler.GetPartyFromLogin(Login, OrganizationNo, CurrentUser, false);
                    if (Party == null)
                        throw new ErrorHandling.MissingResourceException($"Unknown party login '{Login}'.");
                }
                return new EsdhParty(Party);
            }

            public override int? GetUserDocId()
            {
                // Same user query as the e-mail reference, matched on login. Any row count other
                // than exactly one gives null.
                var sql = @"
select [User].[userId]
from [Employees]
join [User] on [User].[StaffId] = [Employees].[staffid]
where [login] = @login and [User].[docActive] = 1
";

                DBHandler dbh = new DBHandler();
                var cmd = dbh.BuildCommand(sql);
                cmd.Parameters.AddWithValue("@login", Login);
                var result = dbh.SqlQuery(cmd);
                var table = result.Tables[0];

                if (table.Rows.Count == 0 || table.Rows.Count > 1) return null;
                return (int)table.Rows[0][0];
            }

            public override string ToString()
            {
                var orgNoStr = !OrganizationNo.HasValue ? "null" : OrganizationNo.Value.ToString();
                return $"LoginPartyReference(Login={(Login ?? "null")}, OrganizationNo={orgNoStr})";
            }

            public override string DisplayTitle()
            {
                return Login ?? _("unknown user");
            }
        }

        class NumberPartyReference : PartyReference
        {
            EsdhUserInfo CurrentUser { get; set; }

            EsdhParty Party { get; set; }

            public Int32 PartyNumber { get; private set; }
            public int? OrganizationNumber { get; private set; }
            public PartyReferenceKind ReferenceKind { get; private set; }
            public Int32? DossierPartyTypeId { get; private set; }

            /// <summary>
            /// Only stores the values; the party is looked up on the first GetEsdhParty call.
            /// </summary>
            public NumberPartyReference(Int32 partyNumber, int? organizationNumber, int? dossierPartyTypeId, EsdhUserInfo uinf, PartyReferenceKind kind)
            {
                PartyNumber = partyNumber;
                OrganizationNumber = organizationNumber;
                CurrentUser = uinf;
                ReferenceKind = kind;
                DossierPartyTypeId = dossierPartyTypeId;
            }

            public override EsdhParty GetEsdhParty()
            {
                if (Party == null)
                {
                    // ReferenceKind tells the handler whether organizations are searched, as
                    // described on the enum.
                    Party = EsdhPartyHandler.GetPartyFromSearchId(PartyNumber, OrganizationNumber, CurrentUser, ReferenceKind);
                }

                // The type override goes on the new instance only. The cached party keeps its
                // looked-up type, and the override is applied again on every call.
                EsdhParty esdhParty = new EsdhParty(Party);
                if (DossierPartyTypeId.HasValue)
                {
                    esdhParty.DossierPartyTypeId = DossierPartyTypeId;
                }

                return esdhParty;
            }

            public override int? GetUserDocId()
            {
                // Matches the party number against docSearchId among active users.
                // OrganizationNumber and ReferenceKind play no part here. Exactly one match gives
                // the user id, and anything else gives null.
                var sql = @"
select [User].[userId]
from [Employees]
join [User] on [User].[StaffId] = [Employees].[staffid]
where [docSearchId] = @partyNumber and [User].[docActive] = 1
";

                DBHandler dbh = new DBHandler();
                var cmd = dbh.BuildCommand(sql);
                cmd.Parameters.AddWithValue("@partyNumber", PartyNumber);
                var result = dbh.SqlQuery(cmd);
                var table = result.Tables[0];

                if (table.Rows.Count == 0 || table.Rows.Count > 1) return null;
                return (int)table.Rows[0][0];
            }

            public override string ToString()
            {
                var orgNumberStr = !OrganizationNumber.HasValue ? "null" : OrganizationNumber.Value.ToString();
                return $"NumberPartyReference(PartyNumber={PartyNumber.ToString()}, OrganizationNumber={orgNumberStr}, ReferenceKind={ReferenceKind.ToString()})";
            }

            public override string DisplayTitle()
            {
                // Built from the number alone, with no lookup, so it works before the party is
                // resolved.
                return _("party with party number {0}", PartyNumber.ToString());
            }
        }

        class CVRCPRPartyReference : PartyReference
        {
            EsdhUserInfo CurrentUser { get; set; }

            EsdhParty Party { get; set; }

            public string CVRCPR { get; private set; }

            public string CVRP { get; private set; }

            public CVRCPRPartyReference(string cvrcpr, string cvrp, EsdhUserInfo uinf)
            {
                // The CVR/CPR number is required; the P-number may be null or empty.
                Condition.Requires(cvrcpr, "cvrcpr").IsNotNullOrEmpty();
                CVRCPR = cvrcpr;
                CVRP = cvrp;
                CurrentUser = uinf;
            }

            public override EsdhParty GetEsdhParty()
            {
                if (Party == null)
                {
                    // Not found gives null and nothing is cached, so the next call looks up again.
                    Party = EsdhPartyHandler.GetPartyFromCVRCPR(CVRCPR, CVRP, CurrentUser);
                    if (Party == null)
                        return null;
                }
                return new EsdhParty(Party);
            }

            public override int? GetUserDocId()
            {
                // Compares only CVRCPR with the userCPR column; CVRP isn't used. Exactly one
                // active user gives the id, and anything else gives null.
                var sql = @"
select [User].[userId]
from [Employees]
join [User] on [User].[StaffId] = [Employees].[staffid]
where userCPR = @cpr and [User].[docActive] = 1
";

                DBHandler dbh = new DBHandler();
                var cmd = dbh.BuildCommand(sql);
                cmd.Parameters.AddWithValue("@cpr", CVRCPR);
                var result = dbh.SqlQuery(cmd);
                var table = result.Tables[0];

                if (table.Rows.Count == 0 || table.Rows.Count > 1) return null;
                return (int)table.Rows[0][0];
            }

            public override string ToString()
            {
                // The P-number is appended only when present. For example, CVRCPR "12345678" with
                // CVRP "1011" gives "CVRCPRPartyReference(CVRCPR=12345678-(P)1011)".
                return "CVRCPRPartyReference(CVRCPR=" + (CVRCPR ?? "null") + (String.IsNullOrEmpty(CVRP) ? "" : "-(P)" + CVRP) + ")";
            }

            public override string DisplayTitle()
            {
                // A null CVRCPR is shown as the localized "<missing>" text, and the P-number part
                // follows the same rule as in ToString.
                return _("party with CVR/CPR {0}{1}", CVRCPR ?? _("<missing>"),
                    String.IsNullOrEmpty(CVRP) ? "" : "-(P)" + CVRP);
            }
        }
    }
}
