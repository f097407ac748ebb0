/*
 * Reads and writes the rows that link a party (by PartyDocId) to picture document nodes. A null
 * Size marks the party's original picture and a value marks a resized copy of that size. All row
 * access goes through one GenericHandler<PartyPicture> with parameterized filter strings. A lookup
 * for one party and size expects at most one row and throws when it finds more. The handler also
 * finds the top-level folder node named PartyPictures, under which picture documents are created.
 */
using PrivaVia.Database;
using PrivaVia.Database.Generic;
using PrivaVia.Utility;
using log4net;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;

namespace PrivaVia.Cabinet.Server.Server.Party.PartyPicture {
    public class PartyPictureHandler {
        private readonly ILog Logger;

        /// <summary>
        /// Localizer for exception messages, set once in the static constructor.
        /// </summary>
        private static LocalizeFormatDelegate _;

        private Product.F2.Common.EsdhUserInfo CurrentUserInfo;

        private GenericHandler<PartyPicture> Handler;

        static PartyPictureHandler() {
            _ = FileLocalizer.Default.Localize;
        }

        public PartyPictureHandler(Product.F2.Common.EsdhUserInfo uinf) {
            Logger = LogManager.GetLogger(typeof(PartyPictureHandler));
            CurrentUserInfo = uinf;

            Handler = new GenericHandler<PartyPicture>();
        }

        /// <summary>
        /// Returns the node of the single row for this party and size, or null when there is none.
        /// A null size selects the original picture.
        /// </summary>
        public long? GetExistingDocumentNodeId(int partyDocId, int? size) {
            var partyPictures = ReadDocumentNodeId(partyDocId, size);
            if(partyPictures.Count == 1)
                return partyPictures.First().DocumentNodeId;
            if(partyPictures.Count > 1)
                throw new ArgumentException(_("The party has more than one picture in the system."));

            return null;
        }

        /// <summary>
        /// Creates a row when none exists for the party and size. Otherwise it points the existing
        /// row at the new node, leaving its Size unchanged. Either way there is at most one row per
        /// party and size.
        /// </summary>
        public void SavePartyPicture(int partyDocId, long documentNodeid, int? size) {
            var existingPartyPictures = ReadDocumentNodeId(partyDocId, size);
            if(existingPartyPictures.Count == 0) {
                Handler.Create(new PartyPicture {
                    PartyDocId = partyDocId,
                    DocumentNodeId = documentNodeid,
                    Size = size
                });
            }
            else if(existingPartyPictures.Count == 1) {
                var partyPicture = existingPartyPictures.First();
                partyPicture.DocumentNodeId = documentNodeid;
                Handler.Update(partyPicture);
            }
            else
                throw new ArgumentException(_("The party has more than one picture in the system."));
        }

        /// <summary>
        /// Removes only resized rows, so the original picture row (Size null) stays.
        /// </summary>
        public void DeleteResizedPartyPictures(int partyDocId) {
            Handler.Delete("PartyDocId = @param1 AND (Size is not null)", partyDocId);
        }

        public void DeleteAllPartyPictures(int partyDocId) {
            Handler.Delete("PartyDocId = @param1", partyDocId);
        }

        private List<PartyPicture> ReadDocumentNodeId(int partyDocId, int? size) {
            var partyPictures = new List<PartyPicture>();
            if(size.HasValue)
                partyPictures = Handler.Read("PartyDocId = @param1 AND Size = @param2", partyDocId, size.Value);
            else
                partyPictures = Handler.Read("PartyDocId = @param1 AND Size is null", partyDocId);
            return partyPictures;
        }

        public List<PartyPicture> ReadAllDocumentNodeIds(int partyDocId) {
            return Handler.Read("PartyDocId = @param1", partyDocId);
        }

        /// <summary>
        /// Only a folder-type node with no parent and the exact name PartyPictures matches. A
        /// missing folder raises ApplicationException rather than returning a default id.
        /// </summary>
        public long GetParentNodeForPartyPictures() {
            const string query = @"
        SELECT Id 
          FROM Node 
         WHERE Nodetype = @param1 
           AND ParentId IS NULL 
           AND [Name] = 'PartyPictures'";
            var dbHandler = new DBHandler();
            var parentId = dbHandler.ExecuteScalarWithTypeCheck<long>(query, (int)Product.F2.Common.NodeTypes.Folder);
            if(!parentId.HasValue)
                throw new ApplicationException("Unable to find Node for PartyPictures");

            return parentId.Value;
        }
    }
}
