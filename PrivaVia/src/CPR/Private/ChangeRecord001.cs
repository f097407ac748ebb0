/*
 * Parses one fixed-width text line of record type 001 into typed fields and exposes each field
 * through a plain read/write property. The public constructor cuts every field from a fixed
 * character offset using the inherited Substring and ParseFieldAsLong helpers. It checks the
 * record type and the gender and throws ChangeRecordsReaderCB.FormatException, carrying the line
 * number, when either is wrong. A private constructor builds the same object from values that are
 * already parsed, without reading a line or running those checks. The last field ends at character
 * 469, so that is the span of the line the parser reads.
 */
using System;
using PrivaVia.Utility;

namespace PrivaVia.CPR.Private
{
    /// <summary>
    /// Both constructors set every field, and no field is derived from another after construction.
    /// </summary>
    public class ChangeRecord001 : ChangeRecord
    {
        /// <summary>
        /// Text fields stay strings as they are cut from the line. Numeric fields are Int64 because
        /// several are twelve digits wide, and a value such as 999,999,999,999 does not fit in an
        /// Int32, whose maximum is 2,147,483,647.
        /// </summary>
        private string recordType;
        /// <summary>
        /// The pnr field and presentPnr are separate ten-character fields read from offsets 3 and
        /// 36.
        /// </summary>
        private string pnr;  
        private Int64 birthdate;
        private string gender;
        private Int64 status;
        private Int64 statusDate;
        private string presentPnr;
        private Int64 guardianShipDate;
        private Int64 newcomerDate;
        private Int64 nameAndAddressProtection;
        private string jobPosition;
        private string addressingName;
        private string co;
        private string locality;
        private string standardAddress;
        private string city;
        private Int64 postalCode;
        private string postalDistrict;
        private Int64 municipality;
        private Int64 roadCode;
        private string houseNumber;
        private string floor;
        private string door;
        private string buildingNumber;
        private string firstname;
        private string lastname;
        private string roadName;
        private string keyConstant;
        private Int64 marketingProtectionDate;

        /// <summary>
        /// Parses a line of the recordtype 001 
        /// </summary>
        public ChangeRecord001(String line, int lineno)
        {
            /*recordType field checking*/
            recordType = Substring(line, lineno, 0, 3);

            // The type is checked before any other field is read. A line of another type therefore
            // fails with this message rather than with a parse error from a field whose layout
            // does not apply to it.
            if (recordType != "001")
            {
                // The localized message receives the found type as {0}, and lineno lets the caller
                // point to the failing input line.
                throw new ChangeRecordsReaderCB.FormatException(
                    FileLocalizer.Default.Localize("Forkert RecordType. Forventet Recordtype: 001. Fandt RecordType: {0}", new object[] { recordType }),
                    lineno);
            }

            // Offsets are contiguous, so each field starts where the previous one ends. For
            // example, pnr covers characters 3 to 12 and birthdate starts at 13 = 3 + 10. Changing
            // one width here shifts the start index of every later field.
            pnr = Substring(line, lineno, 3, 10);
            // The last argument gives ParseFieldAsLong a name for the field it is parsing.
            birthdate = ParseFieldAsLong(line, lineno, 13, 8, "BirthDate");
            gender = Substring(line, lineno, 21, 1);

            // The comparison is exact and case-sensitive, so 'm', a blank or any other character
            // rejects the whole line. It runs after birthdate is parsed, so a line with both a bad
            // birthdate and a bad gender reports the birthdate first.
            if (gender != "M" && gender != "K")
            {
                throw new ChangeRecordsReaderCB.FormatException(
                    FileLocalizer.Default.Localize("Ukendt Køn. Køn skal være 'M' eller 'K'. Fandt Køn: {0}", new object[] { gender }),
                    lineno);
            }

            status = ParseFieldAsLong(line, lineno, 22, 2, "Status");
            // StatusDate, GuardianshipDate, NewcomerDate, NameAndAddressProtection and
            // MarketingProtectionDate are all twelve characters wide, which is why they are held
            // as Int64.
            statusDate = ParseFieldAsLong(line, lineno, 24, 12, "StatusDato");
            presentPnr = Substring(line, lineno, 36, 10);
            guardianShipDate = ParseFieldAsLong(line, lineno, 46, 12, "GuardianshipDate");
            newcomerDate = ParseFieldAsLong(line, lineno, 58, 12, "NewcomerDate");
            nameAndAddressProtection = ParseFieldAsLong(line, lineno, 70, 12, "NameAndAddressProtection");
            jobPosition = Substring(line, lineno, 82, 34);
            addressingName = Substring(line, lineno, 116, 34);
            co = Substring(line, lineno, 150, 34);
            locality = Substring(line, lineno, 184, 34);
            standardAddress = Substring(line, lineno, 218, 34);
            city = Substring(line, lineno, 252, 34);
            // A long value cannot keep leading zeros, so a four-character code written as '0800'
            // is held as 800, and the padding is not recoverable from this field.
            postalCode = ParseFieldAsLong(line, lineno, 286, 4, "PostalCode");
            postalDistrict = Substring(line, lineno, 290, 20);
            municipality = ParseFieldAsLong(line, lineno, 310, 4, "Municipality");
            roadCode = ParseFieldAsLong(line, lineno, 314, 4, "RoadCode");
            // House number, floor and door go through TrimLeft with '0'. The building number below
            // does not and keeps its four raw characters.
            houseNumber = TrimLeft(Substring(line, lineno, 318, 4), '0');
            floor = TrimLeft(Substring(line, lineno, 322, 2), '0');
            door = TrimLeft(Substring(line, lineno, 324, 4), '0');
            buildingNumber = Substring(line, lineno, 328, 4);
            firstname = Substring(line, lineno, 332, 50);
            lastname = Substring(line, lineno, 382, 40);
            roadName = Substring(line, lineno, 422, 20);
            // The fifteen-character field keyConstant ends at 457, where the final
            // twelve-character field begins.
            keyConstant = Substring(line, lineno, 442, 15);
            // This is the last field, covering characters 457 to 468, so a line must reach 469
            // characters for every field to be read.
            marketingProtectionDate = ParseFieldAsLong(line, lineno, 457, 12, "MarketingProctectionDate");
        }

        /// <summary>
        /// Sets recordType to "001" directly and copies each argument unchanged, with no gender or
        /// type validation. Consistency of the values rests entirely on whoever calls it.
        /// </summary>
        private ChangeRecord001(string pnr,
            Int64 birthdate,
            string gender,
            Int64 status,
            Int64 statusDate,
            string presentPnr,
            Int64 guardianShipDate,
            Int64 newcomerDate,
            Int64 nameAndAddressProtection,
            string jobPosition,
            string addressingName,
            string co,
            string locality,
            string standardAddress,
            string city,
            Int64 postalCode,
            string postalDistrict,
            Int64 municipality,
            Int64 roadCode,
            string houseNumber,
            string floor,
            string door,
            string buildingNumber,
            string firstname,
            string lastname,
            string roadName,
            string keyConstant,
            Int64 marketingProtectionDate)
        {
            recordType = "001";
            this.pnr = pnr;
            this.birthdate = birthdate;
            this.gender = gender;
            this.status = status;
            this.statusDate = statusDate;
            this.presentPnr = presentPnr;
            this.guardianShipDate = guardianShipDate;
            this.newcomerDate = newcomerDate;
            this.nameAndAddressProtection = nameAndAddressProtection;
            this.jobPosition = jobPosition;
            this.addressingName = addressingName;
            this.co = co;
            this.locality = locality;
            this.standardAddress = standardAddress;
            this.city = city;
            this.postalCode = postalCode;
            this.postalDistrict = postalDistrict;
            this.municipality = municipality;
            this.roadCode = roadCode;
            this.houseNumber = houseNumber;
            this.floor = floor;
            this.door = door;
            this.buildingNumber = buildingNumber;
            this.firstname = firstname;
            this.lastname = lastname;
            this.roadName = roadName;
            this.keyConstant = keyConstant;
            this.marketingProtectionDate = marketingProtectionDate;

        }
        /// <summary>
        /// Setters store values as given, without the constructor's checks. After construction,
        /// RecordType can stop being "001" and Gender can hold values other than 'M' or 'K'.
        /// </summary>
        public string RecordType
        {
            get { return recordType; }
            set { recordType = value; }
        }
        public string PNR
        {
            get { return pnr; }
            set { pnr = value; }
        }
        public Int64 BirthDate
        {
            get { return birthdate; }
            set { birthdate = value; }
        }
        public string Gender
        {
            get { return gender; }
            set { gender = value; }
        }
        public Int64 Status
        {
            get { return status; }
            set { status = value; }
        }
        public Int64 StatusDate
        {
            get { return statusDate; }
            set { statusDate = value; }
        }
        /// <summary>
        /// PresentPNR is stored exactly as cut from offset 36, untrimmed, just like PNR.
        /// </summary>
        public string PresentPNR
        {
            get { return presentPnr; }
            set { presentPnr = value; }
        }
        public Int64 GuardianShipDate
        {
            get { return guardianShipDate; }
            set { guardianShipDate = value; }
        }
        public Int64 NewcomerDate
        {
            get { return newcomerDate; }
            set { newcomerDate = value; }
        }
        public Int64 NameAndAddressProtection
        {
            get { return nameAndAddressProtection; }
            set { nameAndAddressProtection = value; }
        }
        public string JobPosition
        {
            get { return jobPosition; }
            set { jobPosition = value; }
        }
        public string AddressingName
        {
            get { return addressingName; }
            set { addressingName = value; }
        }
        public string CO
        {
            get { return co; }
            set { co = value; }
        }
        public string Locality
        {
            get { return locality; }
            set { locality = value; }
        }
        public string StandardAddress
        {
            get { return standardAddress; }
            set { standardAddress = value; }
        }
        public string City
        {
            get { return city; }
            set { city = value; }
        }
        /// <summary>
        /// PostalCode, Municipality and RoadCode are each four characters in the line but are
        /// exposed as numbers, so their zero padding is gone.
        /// </summary>
        public Int64 PostalCode
        {
            get { return postalCode; }
            set { postalCode = value; }
        }
        public string PostalDistrict
        {
            get { return postalDistrict; }
            set { postalDistrict = value; }
        }
        public Int64 Municipality
        {
            get { return municipality; }
            set { municipality = value; }
        }
        public Int64 RoadCode
        {
            get { return roadCode; }
            set { roadCode = value; }
        }
        /// <summary>
        /// HouseNumber, Floor and Door return the values after TrimLeft, not the raw fixed-width
        /// text.
        /// </summary>
        public string HouseNumber
        {
            get { return houseNumber; }
            set { houseNumber = value; }
        }
        public string Floor
        {
            get { return floor; }
            set { floor = value; }
        }
        public string Door
        {
            get { return door; }
            set { door = value; }
        }
        public string BuildingNumber
        {
            get { return buildingNumber; }
            set { buildingNumber = value; }
        }
        public string Firstname
        {
            get { return firstname; }
            set { firstname = value; }
        }
        public string Lastname
        {
            get { return lastname; }
            set { lastname = value; }
        }
        public string RoadName
        {
            get { return roadName; }
            set { roadName = value; }
        }
        public string KeyConstant
        {
            get { return keyConstant; }
            set { keyConstant = value; }
        }
        /// <summary>
        /// MarketingProtectionDate holds the parsed value of the line's final twelve characters.
        /// </summary>
        public Int64 MarketingProtectionDate
        {
            get { return marketingProtectionDate; }
            set { marketingProtectionDate = value; }
        }
    }
}
