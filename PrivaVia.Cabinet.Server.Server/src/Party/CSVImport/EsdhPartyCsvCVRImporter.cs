/*
 * Imports company records from a CSV file into the party organization tree, running each line in
 * its own database transaction. The first line handled is taken as the header. It ensures a top
 * "CVR" group exists, stores each column position in instance fields and sets a flag so that later
 * lines are read as data. Each data line has a modification status. Add and modify build or
 * refresh a party keyed by the prefix plus its CVR number and file it under a business-line group
 * below the top group, creating that group on first use. Remove deletes or deactivates the party.
 * Data-line errors are logged and rethrown as CsvException carrying the CVR number, while header
 * errors and out-of-memory pass through unchanged; the header flag, column indexes and group cache
 * are set per instance and not reset by ImportParties.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.Text;
using PrivaVia.Cabinet.Server.Server.Members;
using PrivaVia.CSV;
using static PrivaVia.Database.DBHandler;
using PrivaVia.Product.F2.Common;
using log4net;

namespace PrivaVia.Cabinet.Server.Server.Party.CSVImport
{
	/// <summary>
	/// Relies on inherited members not declared here: _db, _uinf, _externalPartyType,
	/// GetParentOrgDocIdFromSyncKey and GetPartyFromSynchronizationKey.
	/// </summary>
	public class EsdhPartyCsvCVRImporter : EsdhPartyCsvImporterBase
	{
		private const string CVRTopNodeSyncKey = "CVR_TOP";
		/// <summary>
		/// Prefixes both business-line codes and CVR numbers, so groups and companies share one key
		/// space; for example, code "620100" becomes "CVR_620100".
		/// </summary>
		private const string CVRSyncKeyPrefix = "CVR_";

		private static ILog logger = LogManager.GetLogger(typeof(EsdhPartyCsvCVRImporter));

		private int? CVRTopNodeDocId = null;

		/// <summary>
		/// Each index stays -1 when its column is absent from the header; only the cvrnr column is
		/// enforced.
		/// </summary>
		private int CVRUpdateActionIndex = -1;
		private int CVRNameIndex = -1;
		private int CVRCVRIndex = -1;
		private int CVREmailIndex = -1;
		private int CVRPhoneIndex = -1;
		private int CVRFaxIndex = -1;
		private int CVRPostalAddressStreetIndex = -1;
		private int CVRPostalAddressNumberFromIndex = -1;
		private int CVRPostalAddressNumberToIndex = -1;
		private int CVRPostalAddressLetterFromIndex = -1;
		private int CVRPostalAddressLetterToIndex = -1;
		private int CVRPostalAddressFloorIndex = -1;
		private int CVRPostalAddressDoorIndex = -1;
		private int CVRPostalZipIndex = -1;
		private int CVRPostalCityIndex = -1;
		private int CVRPostalPostBoxIndex = -1;
		private int CVRLocationAddressStreetIndex = -1;
		private int CVRLocationAddressNumberFromIndex = -1;
		private int CVRLocationAddressNumberToIndex = -1;
		private int CVRLocationAddressLetterFromIndex = -1;
		private int CVRLocationAddressLetterToIndex = -1;
		private int CVRLocationAddressFloorIndex = -1;
		private int CVRLocationAddressDoorIndex = -1;
		private int CVRLocationZipIndex = -1;
		private int CVRLocationCityIndex = -1;
		private int CVRLocationPostBoxIndex = -1;
		private int CVRMainBusinessLineCodeIndex = -1;
		private int CVRMainBusinessLineTextIndex = -1;

		/// <summary>
		/// Created lazily and holds business-line codes whose group has already been ensured, so
		/// the sync-key lookup runs once per code per instance. A code is added only after its
		/// party has been saved.
		/// </summary>
		private HashSet<string> CVRKnownGroups = null;

		/// <summary>
		/// Kept as a separate type so that HandleLineAsCVR rethrows it unwrapped instead of turning
		/// it into a CsvException.
		/// </summary>
		public class CVRHeaderException : Exception
		{
			public CVRHeaderException(string message)
				: base(message)
			{
			}
		}

		/// <summary>
		/// Add is also the fallback for any status text that is not recognized.
		/// </summary>
		private enum CVRUpdateActionEnum
		{
			Add,
			Modify,
			Remove
		}

		public EsdhPartyCsvCVRImporter(EsdhUserInfo uinf)
			: base(uinf)
		{
		}

		public void ImportParties(string inputFile, string outputFile = null, Encoding encoding = null, CsvRunProgressedHandler csvRunProgressedHandler = null, System.DateTime? dataTimeStamp = null)
		{
			// Stays null when no line is handled, and the final log then reports 0.
			int? lastLine = null;

			ICsvRunner runner = new CsvFileRunner(inputFile, outputFile, encoding, null, delegate(CsvLine line)
			{
				lastLine = line.LineNo;

				HandleLineInTransaction(line, dataTimeStamp);

				if ((lastLine.HasValue) && (lastLine.Value > 0) && (lastLine.Value % 1000 == 0))
				{
					logger.DebugFormat("CSVImporter has processed {0} parties...", lastLine.Value);
				}
				if ((lastLine.HasValue) && (lastLine.Value > 0) && (lastLine.Value % 25000 == 0))
				{
					logger.Debug("CSVImporter is doing forced garbage collection");
					GC.Collect();
					GC.WaitForPendingFinalizers();

				}
			});

			if (csvRunProgressedHandler != null)
			{
				runner.CsvRunProgressed += csvRunProgressedHandler;
			}

			runner.Run();

			logger.DebugFormat("CSVImporter completed. Total number of parties processed: {0}", lastLine.HasValue ? lastLine.Value : 0);

			if (csvRunProgressedHandler != null)
			{
				runner.CsvRunProgressed -= csvRunProgressedHandler;
			}

		}

		private void HandleLineInTransaction(CsvLine line, System.DateTime? dataTimeStamp)
		{
			_db.ExecuteInTransaction(delegate
			{
				HandleLineAsCVR(line, dataTimeStamp);
			});
		}

		private bool IsCVRHeaderHandled{ get; set;}

		/// <summary>
		/// Maps each column name to its position. CVRCVRIndex is assigned before the check, so it
		/// is -1 when the exception is thrown.
		/// </summary>
		private void InitializeCVRIndexConstants(CsvLine line)
		{
			
			CVRCVRIndex = line.GetIndexOf("cvrnr");
			if (CVRCVRIndex == -1)
			{
				
				throw new CVRHeaderException("Invalid header, cvrnr field missing.");
			}
			CVRUpdateActionIndex = line.GetIndexOf("modifikationsstatus");
			CVRNameIndex = line.GetIndexOf("navn_tekst");
			CVREmailIndex = line.GetIndexOf("email_kontaktoplysning");
			CVRPhoneIndex = line.GetIndexOf("telefonnummer_kontaktoplysning");
			CVRFaxIndex = line.GetIndexOf("telefax_kontaktoplysning");
			CVRPostalAddressStreetIndex = line.GetIndexOf("postadresse_vejnavn");
			CVRPostalAddressNumberFromIndex = line.GetIndexOf("postadresse_husnummerFra");
			CVRPostalAddressNumberToIndex = line.GetIndexOf("postadresse_husnummerTil");
			CVRPostalAddressLetterFromIndex = line.GetIndexOf("postadresse_bogstavFra");
			CVRPostalAddressLetterToIndex = line.GetIndexOf("postadresse_bogstavTil");
			CVRPostalAddressFloorIndex = line.GetIndexOf("postadresse_etage");
			CVRPostalAddressDoorIndex = line.GetIndexOf("postadresse_sidedoer");
			CVRPostalZipIndex = line.GetIndexOf("postadresse_postnr");
			CVRPostalCityIndex = line.GetIndexOf("postadresse_postdistrikt");
			CVRPostalPostBoxIndex = line.GetIndexOf("postadresse_postboks");
			CVRLocationAddressStreetIndex = line.GetIndexOf("beliggenhedsadresse_vejnavn");
			CVRLocationAddressNumberFromIndex = line.GetIndexOf("beliggenhedsadresse_husnummerFra");
			CVRLocationAddressNumberToIndex = line.GetIndexOf("beliggenhedsadresse_husnummerTil");
			CVRLocationAddressLetterFromIndex = line.GetIndexOf("beliggenhedsadresse_bogstavFra");
			CVRLocationAddressLetterToIndex = line.GetIndexOf("beliggenhedsadresse_bogstavTil");
			CVRLocationAddressFloorIndex = line.GetIndexOf("beliggenhedsadresse_etage");
			CVRLocationAddressDoorIndex = line.GetIndexOf("beliggenhedsadresse_sidedoer");
			CVRLocationZipIndex = line.GetIndexOf("beliggenhedsadresse_postnr");
			CVRLocationCityIndex = line.GetIndexOf("beliggenhedsadresse_postdistrikt");
			CVRLocationPostBoxIndex = line.GetIndexOf("beliggenhedsadresse_postboks");
			CVRMainBusinessLineCodeIndex = line.GetIndexOf("hovedbranche_kode");
			CVRMainBusinessLineTextIndex = line.GetIndexOf("hovedbranche_tekst");
		}

		/// <summary>
		/// Decides whether the postal address is used; all three parts must be non-blank.
		/// </summary>
		private bool HasAcceptableAddress(string street, string zip, string city)
		{
			return !(string.IsNullOrWhiteSpace(street)
				|| string.IsNullOrWhiteSpace(zip)
				|| string.IsNullOrWhiteSpace(city));
		}

		/// <summary>
		/// Worked example: street "Vej", numbers "12" and "14", letterFrom "A", no letterTo, floor
		/// "2", door "th" gives "Vej 12-14 A, 2 th". If there are no numbers or letters, the result
		/// is "Vej " with a trailing space.
		/// </summary>
		private string ConstructAddressString(string street, string numberFrom, string numberTo, string letterFrom, string letterTo, string floor, string door)
		{
			string partOne, partTwo, partThree;

			// A range is joined with "-". A lone from or to value is used as is, and null means
			// neither is set.
			string ConcatNumberRange()
			{
				if (string.IsNullOrWhiteSpace(numberFrom))
				{
					if (string.IsNullOrWhiteSpace(numberTo))
					{
						return null;
					}
					else
					{
						return numberTo;
					}
				}
				else if (string.IsNullOrWhiteSpace(numberTo))
				{
					return numberFrom;
				}
				else
				{
					return $"{numberFrom}-{numberTo}";
				}
			}

			string ConcatLetterRange()
			{
				if (string.IsNullOrWhiteSpace(letterFrom))
				{
					if (string.IsNullOrWhiteSpace(letterTo))
					{
						return null;
					}
					else
					{
						return letterTo;
					}
				}
				else if (string.IsNullOrWhiteSpace(letterTo))
				{
					return letterFrom;
				}
				else
				{
					return $"{letterFrom}-{letterTo}";
				}
			}

			var numberRange = ConcatNumberRange();
			var letterRange = ConcatLetterRange();

			// The number part and the letter part are joined by a space; either one alone is used
			// as is, and null means both are empty.
			partTwo = (numberRange == null ? letterRange : (letterRange == null ? numberRange : $"{numberRange} {letterRange}"));

			string ConcatFloorAndDoor()
			{
				if (string.IsNullOrWhiteSpace(floor))
				{
					if (string.IsNullOrWhiteSpace(door))
					{
						return null;
					}
					else
					{
						return door;
					}
				}
				else if (string.IsNullOrWhiteSpace(door))
				{
					return floor;
				}
				else
				{
					return $"{floor} {door}";
				}
			}

			var floorAndDoor = ConcatFloorAndDoor();
			// The floor and door text is appended after ", " only when at least one of them is
			// set.
			partOne = floorAndDoor == null ? $"{street ?? ""} {partTwo ?? ""}" : $"{street ?? ""} {partTwo ?? ""}, {floorAndDoor}";
			return partOne;
		}


		private int? CreateGroupIfMissing(string parentGroupSyncKey, string groupName, string groupSyncKey)
		{
			var parentGroupDocId = GetParentOrgDocIdFromSyncKey(parentGroupSyncKey);

			return CreateGroupIfMissing(parentGroupDocId, groupName, groupSyncKey);
		}

		/// <summary>
		/// Returns the id of an existing organization with this key. Otherwise it creates an active
		/// group of the external party type under the given parent. An existing group keeps its
		/// name and parent.
		/// </summary>
		private int? CreateGroupIfMissing(int parentGroupDocId, string groupName, string groupSyncKey)
		{

			int? docId;
			docId = EsdhOrganization.GetDocIdBySyncKey(groupSyncKey);
			if (!docId.HasValue)
			{
				var node = new EsdhParty()
				{
					OrganizationType = _externalPartyType,
					Name = groupName,
					SynchronizationKey = groupSyncKey,
					PartyActive = true
				};
				node = EsdhOrganization.Create(parentGroupDocId, node, _uinf);
				docId = node.DocId;
			}
			return docId;
		}

		/// <summary>
		/// A five-character numeric code gets a leading zero and is dotted in pairs, so "62010"
		/// becomes "06.20.10 - text". Null inputs give "99.99.99 - &lt;uoplyst branche&gt;", and a
		/// code of any other length, such as "1234", gives "1234 - text".
		/// </summary>
		private string CreateGroupName(string code, string text)
		{
			if (code == null) code = "999999";
			if (text == null) text = "<uoplyst branche>";
			if ((code.Length == 5) && (int.TryParse(code, out int value))) code = "0" + code;
			if ((code != null) && (code.Length == 6))
			{
				return $"{code.Substring(0, 2)}.{code.Substring(2, 2)}.{code.Substring(4, 2)} - {text}";
			}
			else
			{
				return $"{code} - {text}";
			}
		}

		/// <summary>
		/// Returns early for codes that are already cached but does not add to the cache itself.
		/// The group name is fixed by the first text seen for a code.
		/// </summary>
		private void CreateBusinessLineGroupIfMissing(int parentGroupDocId, string businessLineCode, string businessLineText)
		{
			if (CVRKnownGroups == null) CVRKnownGroups = new HashSet<string> { };
			if (CVRKnownGroups.Contains(businessLineCode)) return;
			string groupName = CreateGroupName(businessLineCode, businessLineText);
			string groupSyncKey = GetSyncKeyFromCode(businessLineCode);
			int? grpDocId = CreateGroupIfMissing(parentGroupDocId, groupName, groupSyncKey);
		}

		private string GetSyncKeyFromCode(string code)
		{
			return CVRSyncKeyPrefix + code;
		}

		private void HandleLineAsCVR(CsvLine line, DateTime? dataTimeStamp)
		{
			
			// Kept outside the try block so that every catch clause can put the number into its
			// message.
			string cvrNo = null; // Used in error messages
			try
			{
				if (!IsCVRHeaderHandled)
				{
					try
					{
						// The top group is ensured before the columns are read. Any non-header
						// failure here becomes a CVRHeaderException, which the outer catch also
						// rethrows unchanged.
						CVRTopNodeDocId = CreateGroupIfMissing(null, "CVR", CVRTopNodeSyncKey);
						InitializeCVRIndexConstants(line);
						IsCVRHeaderHandled = true;
						// The header line is never imported as a party.
						return;
					}

					catch (CVRHeaderException)
					{
						throw;
					}
					catch (Exception)
					{
						throw new CVRHeaderException("Error in CVR header");
					}
				}


				cvrNo = line.GetRequiredString(CVRCVRIndex);
				// The status is required and compared case-sensitively: "ny" maps to Add,
				// "modificeret" to Modify and "fjernet" to Remove.
				var t01 = line.GetRequiredString(CVRUpdateActionIndex);
				var updateAction = t01 == "ny" ? CVRUpdateActionEnum.Add 
					: t01 == "modificeret" ? CVRUpdateActionEnum.Modify 
						: t01 == "fjernet" ? CVRUpdateActionEnum.Remove 
							: CVRUpdateActionEnum.Add;


				if (updateAction == CVRUpdateActionEnum.Add || updateAction == CVRUpdateActionEnum.Modify)
				{
					string name = line.GetOptionalString(CVRNameIndex) ?? string.Empty;
					// Only the name is truncated. Other fields that are too long can reach the SQL
					// error that CreateOrUpdateParty translates.
					if (name.Length > 255)
					{
						name = name.Substring(0, 255);
					}
					string email = line.GetOptionalString(CVREmailIndex) ?? string.Empty;
					string phoneNo = line.GetOptionalString(CVRPhoneIndex) ?? string.Empty;
					string fax = line.GetOptionalString(CVRFaxIndex) ?? string.Empty;


					string address;
					string zip;
					string city;
					// The postal address is used only when its street, zip and city are all
					// non-blank. Otherwise the location address is used, even if it is also
					// incomplete.
					if (HasAcceptableAddress(line.GetOptionalString(CVRPostalAddressStreetIndex), line.GetOptionalString(CVRPostalZipIndex), line.GetOptionalString(CVRPostalCityIndex)))
					{
						address = ConstructAddressString(
							line.GetOptionalString(CVRPostalAddressStreetIndex),
							line.GetOptionalString(CVRPostalAddressNumberFromIndex),
							line.GetOptionalString(CVRPostalAddressNumberToIndex),
							line.GetOptionalString(CVRPostalAddressLetterFromIndex),
							line.GetOptionalString(CVRPostalAddressLetterToIndex),
							line.GetOptionalString(CVRPostalAddressFloorIndex),
							line.GetOptionalString(CVRPostalAddressDoorIndex));
						zip = line.GetOptionalString(CVRPostalZipIndex) ?? string.Empty;
						city = line.GetOptionalString(CVRPostalCityIndex) ?? string.Empty;
					}
					else
					{
						address = ConstructAddressString(
							line.GetOptionalString(CVRLocationAddressStreetIndex),
							line.GetOptionalString(CVRLocationAddressNumberFromIndex),
							line.GetOptionalString(CVRLocationAddressNumberToIndex),
							line.GetOptionalString(CVRLocationAddressLetterFromIndex),
							line.GetOptionalString(CVRLocationAddressLetterToIndex),
							line.GetOptionalString(CVRLocationAddressFloorIndex),
							line.GetOptionalString(CVRLocationAddressDoorIndex));
						zip = line.GetOptionalString(CVRLocationZipIndex) ?? string.Empty;
						city = line.GetOptionalString(CVRLocationCityIndex) ?? string.Empty;
					}

					string subStreet = "";
					// These defaults match CreateGroupName, so a company without a business line
					// goes under "CVR_999999".
					string branchCode = line.GetOptionalString(CVRMainBusinessLineCodeIndex) ?? "999999";
					string branchText = line.GetOptionalString(CVRMainBusinessLineTextIndex) ?? "<uoplyst branche>";

					var synchronizationKey = GetSyncKeyFromCode(cvrNo);
					// A party without a DocId is new and is created by CreateOrUpdateParty; one
					// with a DocId is updated and moved.
					var party = GetPartyFromSynchronizationKey(synchronizationKey);
					party.SynchronizationKey = synchronizationKey;
					party.Name = name;
					party.EMail = email;
					party.Phone = phoneNo;
					party.Telefax = fax;
					party.CVRCPR = cvrNo;
					party.Address1 = address;
					// The secondary address line is cleared on every add or modify.
					party.Address2 = subStreet;
					party.PostalCode = zip;
					party.City = city;
					party.OrganizationType = _externalPartyType;

					// Records the supplied data timestamp, or the local time when none was given.
					party.LastUpdatedFromCPR = dataTimeStamp ?? System.DateTime.Now;

					// The group must exist before CreateOrUpdateParty resolves the parent key from
					// the same code.
					CreateBusinessLineGroupIfMissing((int)CVRTopNodeDocId, branchCode, branchText);
					string parentSyncKey = GetSyncKeyFromCode(branchCode);
					CreateOrUpdateParty(parentSyncKey, party, true);

					// Register the branche so we only create branches once per import
					CVRKnownGroups.Add(branchCode);
				}
				else if (updateAction == CVRUpdateActionEnum.Remove)
				{
					// Removing a party that does not exist logs a warning and does not fail the
					// line. Each deletion outcome is logged at its own level.
					string synchronizationKey = GetSyncKeyFromCode(cvrNo);
					var party = GetPartyFromSynchronizationKey(synchronizationKey);
					if (!party.DocId.HasValue)
					{
						logger.WarnFormat("Could not delete non-existing party, CVR = {0}", cvrNo);
					}
					else
					{
						var result = EsdhOrganization.DeleteOrDeactivate(party, _uinf);
						switch (result.ResultCode)
						{
							case PrivaVia.Product.F2.Common.Party.DeleteOrDeactivateResultEnum.Skipped:
								logger.ErrorFormat("Could not delete party, CVR = {0}", cvrNo);
								break;
							case PrivaVia.Product.F2.Common.Party.DeleteOrDeactivateResultEnum.Deactivated:
								logger.WarnFormat("Could not delete party, it was deactivated instead, CVR = {0}", cvrNo);
								break;
							case PrivaVia.Product.F2.Common.Party.DeleteOrDeactivateResultEnum.Deleted:
								logger.InfoFormat("Party deleted, CVR = {0}", cvrNo);
								break;
						}
					}
				}
			}
			catch (OutOfMemoryException)
			{
				// Out-of-memory and header errors pass through unwrapped, so they are not reported
				// as a per-line CVR error.
				throw;
			}
			catch (CVRHeaderException)
			{
				throw;
			}
			catch (CsvException ex)
			{
				// Rebuilds the CsvException with the CVR number and with line breaks flattened, so
				// the message stays on one line.
				logger.Error(string.Format("Could not process CVR entry, CVR = {0}", cvrNo ?? "<unknown>"), ex);
				throw new CsvException(
					string.Format("{1}. Could not process CVR entry, CVR = {0}", (cvrNo ?? "<unknown>"), (ex.Message ?? "<unspecified error in CSV file>")).Replace("\r\n", " ").Replace("\n", " ")
				);
			}
			catch (Exception ex)
			{
				// The original message is kept only in the log; the thrown CsvException carries
				// only the CVR number.
				logger.Error(string.Format("Could not process CVR entry, CVR = {0}", cvrNo ?? "<unknown>"), ex);
				throw new CsvException(string.Format("Could not process CVR entry, CVR = {0}",
					cvrNo ?? "<unknown>").Replace("\r\n", " ").Replace("\n", " ")
				);
			}
		}

		/// <summary>
		/// Updates an existing party. A new one is created only when active is true, which is
		/// always the case from HandleLineAsCVR. Validation failures and SQL error 8152, which SQL
		/// Server raises when string or binary data would be truncated, become CsvExceptions; other
		/// SQL errors propagate.
		/// </summary>
		private void CreateOrUpdateParty(string parentSynchronizationKey, EsdhParty party, bool active)
		{
			// This runs before the try block, so a failure to resolve the parent is not
			// translated.
			int parentOrgDocId = GetParentOrgDocIdFromSyncKey(parentSynchronizationKey);
			try
			{
				if (party.DocId != null)
				{
					UpdateParty(parentSynchronizationKey, party, active, parentOrgDocId);
				}
				else if (active)
				{
					CreateParty(party, parentOrgDocId);
				}
			}
			catch (ErrorHandling.UniqueEmailOnInactivePartyValidationException ex)
			{
				throw new CsvException("UniqueEmailOnInactivePartyValidationException: '{0}'", ex.Message);
			}
			catch (ErrorHandling.ValidationException ex)
			{
				throw new CsvException("ValidationException: '{0}'", ex.Message);
			}
			catch (SqlException ex)
			{
				if (ex.Errors.Cast<SqlError>().Any(error => error.Number == 8152))
				{
					throw new CsvException("Et felt er for langt", ex.Message);
				}
				else
				{
					throw;
				}
			}
		}

		private void CreateParty(EsdhParty party, int parentOrgDocId)
		{
			// The returned party is discarded.
			EsdhOrganization.Create(parentOrgDocId, party, _uinf);
		}

		/// <summary>
		/// Captures the active state before saving, moves the party when a parent key is given, and
		/// toggles activation only when the requested state differs. Since the caller always passes
		/// true, only reactivation can happen here.
		/// </summary>
		private void UpdateParty(string parentSynchronizationKey, EsdhParty party, bool? active, int parentOrgDocId)
		{
			bool wasActive = party.PartyActive;
			EsdhOrganization.Update(party, _uinf);
			if (!string.IsNullOrEmpty(parentSynchronizationKey))
			{
				EsdhOrganization.MoveOrganization(party.DocId.Value, parentOrgDocId, _uinf);
			}
			if (active != null && wasActive != active.Value)
			{
				if (active == false)
				{
					EsdhOrganization.DeleteOrDeactivate(party, _uinf);
				}
				else
				{
					EsdhOrganization.UnDeleteOrReactivate(party, false, _uinf);
				}
			}
		}

	}
}
