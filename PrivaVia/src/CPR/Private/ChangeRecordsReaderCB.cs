using System;
using System.IO;
using PrivaVia.CPR;
using PrivaVia.ErrorHandling;

namespace PrivaVia.CPR.Private
{
    /// <summary>
    /// Reads a change file whose first line is a 000 start record and whose later lines go to the
    /// handler by their three-character record type.
    /// </summary>
    public class ChangeRecordsReaderCB
    {
        private TextReader reader;
        private int rowNumber;
        private IChangeRecordsHandler callbackHandler;
        /// <summary>
        /// A 001 record is held here until the next 009, because the task passed with it comes from
        /// that 009's event code. Null until the first 001 is read.
        /// </summary>
        private ChangeRecord001 record01_savedforLater;
        /// <summary>
        /// Maps an event code to a local task. Matching is exact and case-sensitive, and any
        /// unlisted code gives None.
        /// </summary>
        public LocalCPR_Tasks GetLocalTask(string CPR_Event)
        {
            switch (CPR_Event)
            {
                case "A01": //Flytning
                    return LocalCPR_Tasks.Flytning;
                case "A02": //Forsvindingsmeddelelse – generel
                    return LocalCPR_Tasks.Forsvinding;
                case "A03": //Genfindingsmeddelelse
                    return LocalCPR_Tasks.Genfinding;
                case "A04": // Genindrejse fra udlandet eller genindrejse til ejendomme med blokopdeling
                    return LocalCPR_Tasks.Genindrejse;
                case "A06": // Udrejse meddelelse 
                    return LocalCPR_Tasks.Udrejse;
                case "A07": // Conavne - Skift mellem personnavn med p-nr og s-nr og p-nr og s-nr 
                    return LocalCPR_Tasks.CoNavn;
                case "A08": // A08 Opdater udland Lokal afvigelseslog ved opdatering af folkeregisteradresse til udland.
                    return LocalCPR_Tasks.Opdaterudland;
                case "A09": // A09 Korr aktuel adresse Lokal afvigelseslog ved rettelse i aktuelle adressefelter.
                    return LocalCPR_Tasks.KorrAktuelAdresse;
                case "A10": // A10 Annu aktuel adresse Lokal afvigelseslog ved annullering af aktuelle adressefelter. 
                    return LocalCPR_Tasks.AnnuAktuelAdresse;
                case "A13": // A13 Navneændring Med navneændring menes en ændring af hele eller del af personnavn eller efternavn. 
                    return LocalCPR_Tasks.Navneændring;
                case "A14": // A14 Navngivelse Med navngivelse menes ændring fra Ukendt til kendt fornavn og/eller efternavn.
                    return LocalCPR_Tasks.Navngivelse;
                case "A15": // A15 Opdater navnefelter Lokal afvigelseslog ved opdatering af personnavn.
                    return LocalCPR_Tasks.OpdaterNavneFelter;
                case "A16": // A16 Korr aktuelle navne Lokal afvigelseslog ved rettelse i navnefelterne og/eller navnekoden.
                    return LocalCPR_Tasks.KorrAktuelNavne;
                case "A17": // A17 Annu aktuel navne Lokal afvigelseslog ved annullering af navnefelterne og/eller navnekoden. 
                    return LocalCPR_Tasks.AnnuAktuelNavne;
                case "A19": // Løbende vielse 
                    return LocalCPR_Tasks.Vielse;
                case "A20": //Skilsmisse meddelelse 
                    return LocalCPR_Tasks.Skilsmisse;
                case "A21": // Dødsfaldsmeddelelse 
                    return LocalCPR_Tasks.Dødsfald;
                case "A24": // A24 Korr dødsdato Lokal afvigelseslog ved retting af dødsdato i evt nøgledata.
                    return LocalCPR_Tasks.KorrDødsDato;
                case "A25": // A25 Ikke død Lokal afvigelseslog ved annullering af dødsfaldsdata på person og/eller evt nøgledata.
                    return LocalCPR_Tasks.IkkeDød;
                case "A33": // A33 Beskyttelse Lokal afvigelseslog ved ændring til eller fra særlig beskyttelse i statusoplysninger.
                    return LocalCPR_Tasks.Beskyttelse;
                case "A34": // A34 Opdater person Lokal afvigelseslog ved opdatering af person.
                    return LocalCPR_Tasks.OpdaterPerson;
                case "A40": // A40 Annu aktuel CPR Lokal afvigelseslog ved annullering af helfelter.
                    return LocalCPR_Tasks.AnnuAktuelCPR;
                case "A42": // A42 Tekn ny adresse Lokal afvigelseslog ved Teknisk etablering af ny aktuel adresse i forbindelse med udflytning.
                    return LocalCPR_Tasks.TekNyAdresse;
                case "A45": // A45 PNrabonnent Lokal afvigelseslog ved indsættelse og ophør af pnrabonnementstekst 
                    return LocalCPR_Tasks.PNRAbonnent;
                case "A47": // A47 Opdater kontaktAddr Lokal afvigelseslog ved ændring af kontaktadresse i folkeregistret og besked til SVMulabonnornet. 
                    return LocalCPR_Tasks.OpdaterKontaktAddr;
                case "A73": // A73 Undervaergemaal Bosted meddelelse for efterlyste narkomaner 
                    return LocalCPR_Tasks.UnderVaergemaal;
                case "A74": // A74 Rekvisitionsperson Lokal afvigelseslog ved personoprettelse i CPR ved rekvisitionsmeddelelse 
                    return LocalCPR_Tasks.RekvisitionPerson;
                case "K74": // K74 Tekn rekvisitionspers Lokal afvigelseslog ved personoprettelse i CPR ved rekvisitionsmeddelelse 
                    return LocalCPR_Tasks.TekRekvisitionPers;
                case "P02": // P02 Slet CPR Sletning af ajourført person inkl. P-nr, S-nr og K-nr. 
                    return LocalCPR_Tasks.SletCPR;
                case "P03": // P03 Ændring af CPR nr. Ændring af reguleret person til ajourført person inkl. P-nr, S-nr og K-nr.
                    return LocalCPR_Tasks.AendringCPR;
                case "P10": // P10 Aendr postByVej Ændring af postBynavne og vejkoder og navne i ajourførte personer, statistikmateriale og gradueret billedrapportering. 
                    return LocalCPR_Tasks.AendrPostByVej;
                case "P11": // P11 Auto sletbeskyttelse Slette Særlig Beskyttelse på personer med en sidste bevægelsesdato ældre end en vis historik. Special Aktionskode i Planen. 
                    return LocalCPR_Tasks.AutoSletbeskyttelse;

                case "P31": // Indrejse med nyt cpr
                    return LocalCPR_Tasks.IndrejseNytCPR;

                case "P42": // P42 Aendring CPR fortryd. Ændring/Annullering(P42) af reguleret person, der inden for en vis historik ændret til ajourført person. Ændring er : P-nr, S-nr, K-nr og postnr. 
                    return LocalCPR_Tasks.AendringCPRFortryd;
                case "P43": // P43 Fortryd CPR, Annullering(P42) af reguleret person, der inden for en vis historik ændret til ajourført person. Annullering er : P-nr, S-nr og K-nr. 
                    return LocalCPR_Tasks.FortrydCPR;

                default:
                    return LocalCPR_Tasks.None;
            }
        }

        public ChangeRecordsReaderCB(TextReader reader)
        {
            this.reader = reader;
            rowNumber = 0;
        }

        /// <summary>
        /// Any failure, whether in record parsing or in the handler, is rethrown as a
        /// UIApplicationException whose message carries the current row number.
        /// </summary>
        public void Parse(IChangeRecordsHandler handler)
        {
            callbackHandler = handler;
            try
            {
                // Row numbers are 1-based. The start record is row 1, so the loop starts counting
                // at 2.
                rowNumber = 1;
                ParseFirstLine();
                rowNumber = 2;
                ParseLines();
            }
            catch (Exception ex)
            {
                throw new UIApplicationException("{0} (linie {1})", ex.Message, rowNumber);
            }
        }

        private void ParseFirstLine()
        {
            var startLine = new ChangeRecord000(reader.ReadLine(), rowNumber);
            callbackHandler.ChangeRecord000(startLine);
        }

        private void ParseLines()
        {
            string line;
            while ((line = reader.ReadLine()) != null)
            {
                // A line shorter than three characters, including an empty one, throws here and is
                // reported with its row number.
                string recordType = line.Substring(0, 3);
                if (recordType == "001")
                {
                    // A second 001 before a 009 replaces the first one without passing it on.
                    record01_savedforLater = new ChangeRecord001(line, rowNumber);

                }
                else if (recordType == "002")
                {
                    var record = new ChangeRecord002(line, rowNumber);
                    callbackHandler.ChangeRecord002(record);
                }
                else if (recordType == "003")
                {
                    var record = new ChangeRecord003(line, rowNumber);
                    callbackHandler.ChangeRecord003(record);
                }
                else if (recordType == "004")
                {
                    var record = new ChangeRecord004(line, rowNumber);
                    callbackHandler.ChangeRecord004(record);
                }
                else if (recordType == "005")
                {
                    var record = new ChangeRecord005(line, rowNumber);
                    callbackHandler.ChangeRecord005(record);
                }

                else if (recordType == "009")
                {
                    var record = new ChangeRecord009(line, rowNumber);

                    // The held 001 reaches the handler just before the 009 that supplied its task.
                    // It is passed again for every later 009 until another 001 replaces it, and
                    // null is passed if no 001 has been read yet.
                    callbackHandler.ChangeRecord001(record01_savedforLater, GetLocalTask(record.Event));

                    callbackHandler.ChangeRecord009(record);

                }
                else if (recordType == "010")
                {
                    var record = new ChangeRecord010(line, rowNumber);
                    callbackHandler.ChangeRecord010(record);
                }
                else if (recordType == "999")
                {
                    // A 999 record does not end the loop; reading continues until ReadLine returns
                    // null.
                    ParseLastLine(line);
                }
                else if (recordType == "910")
                {
                    var record = new ChangeRecord910(line, rowNumber);
                    callbackHandler.ChangeRecord910(record);
                }
                else
                {
                    // Inside this class the name refers to the nested FormatException below, not
                    // System.FormatException. Parse wraps it like any other failure.
                    throw new FormatException(string.Format("Unknown RecordType: {0}", recordType), rowNumber);
                }

                // Only reached after a line is handled, so an exception reports the row of the
                // failing line.
                rowNumber++;
            }
        }

        private void ParseLastLine(string line)
        {
            var endRecord = new ChangeRecord999(line, rowNumber);
            callbackHandler.ChangeRecord999(endRecord);
        }

        /// <summary>
        /// RowNumber survives serialization. The key written in GetObjectData must match the one
        /// read in the serialization constructor.
        /// </summary>
        [Serializable]
        public class FormatException : ApplicationException
        {
            public int RowNumber;
            public FormatException(string message, int rowNumber) : base(message) { this.RowNumber = rowNumber; }

            public override void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            {
                base.GetObjectData(info, context);
                info.AddValue("RowNumber", RowNumber);
            }

            protected FormatException(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context) :
                base(info, context)
            {
                this.RowNumber = info.GetInt32("RowNumber");
            }
        }

        /// <summary>
        /// Calls arrive in file order, except that each 001 is delivered when the following 009 is
        /// read.
        /// </summary>
        public interface IChangeRecordsHandler
        {
            void ChangeRecord000(ChangeRecord000 startRecord);
            void ChangeRecord001(
                ChangeRecord001 record,
                LocalCPR_Tasks task);
            void ChangeRecord002(ChangeRecord002 record);
            void ChangeRecord003(ChangeRecord003 record);
            void ChangeRecord004(ChangeRecord004 record);
            void ChangeRecord005(ChangeRecord005 record);
            void ChangeRecord009(ChangeRecord009 record);
            void ChangeRecord010(ChangeRecord010 record);
            void ChangeRecord999(ChangeRecord999 endRecord);
            void ChangeRecord910(ChangeRecord910 record);
        }

        /// <summary>
        /// Members without an explicit value continue from Genfinding = 3, so Genindrejse is 4 and
        /// FortrydCPR is 33. None = 34 sits right after that run, so inserting a member anywhere in
        /// it shifts every later number and puts FortrydCPR on 34.
        /// </summary>
        public enum LocalCPR_Tasks
        {
            Flytning = 1,             //= A01
            Forsvinding = 2,          // A02
            Genfinding = 3,           // A03
            Genindrejse,              // A04
            Udrejse,                  // A06
            CoNavn,                   // A07
            Opdaterudland,            // A08
            KorrAktuelAdresse,        // A09
            AnnuAktuelAdresse,        // A10

            Navneændring,             // A13
            Navngivelse,              // A14
            OpdaterNavneFelter,       // A15
            KorrAktuelNavne,          // A16
            AnnuAktuelNavne,          // A17

            Dødsfald,                 // A21
            KorrDødsDato,             // A24
            IkkeDød,                  // A25

            Beskyttelse,              // A33
            OpdaterPerson,            // A34

            AnnuAktuelCPR,            // A40

            TekNyAdresse,             // A42

            PNRAbonnent,              // A45

            OpdaterKontaktAddr,       // A47

            UnderVaergemaal,          // A73
            RekvisitionPerson,        // A74
            TekRekvisitionPers,       // K74

            SletCPR,                  // P02
            AendringCPR,              // P03
            AendrPostByVej,           // P10
            AutoSletbeskyttelse,      // P11

            IndrejseNytCPR,           // P31

            AendringCPRFortryd,       // P42
            FortrydCPR,               // P43

            Vielse = 35,
            Skilsmisse = 36,
            None = 34,
        }
    }

}
