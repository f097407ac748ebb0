/*
 * Reads and writes the keyword rows attached to nodes, and turns keyword definitions from an
 * enum-type registry into KeyWord objects. SetKeyWordList syncs a node's stored rows against a
 * wanted list using Read, Create and Delete. ReplaceKeywordsForNode reuses it to copy one node's
 * keywords onto another. Title paths such as "A/B" are resolved one level at a time against active
 * registry items, starting from a root with no parent. CreateKeyWordList turns each path into
 * exactly one keyword or raises a validation error, and every registry item becomes a KeyWord
 * through GetKeywordFromEnumTypeItem, which also attaches its localized parent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PrivaVia.Cabinet.Server.LoggingProvider;
using PrivaVia.Cabinet.Server.Server.EnumType;
using PrivaVia.Database;
using PrivaVia.Database.Generic;
using PrivaVia.ErrorHandling;
using PrivaVia.Linq;
using PrivaVia.Product.F2.Common.CurrentUser;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.EnumType;
using PrivaVia.Castle;
using Castle.Core.Internal;
using PrivaVia.Utility;

namespace PrivaVia.Cabinet.Server.Server
{
    public class KeyWordHandler
    {
        private readonly EsdhUserInfo userInfo;

        /// <summary>
        /// For backwards compatibility default to current userinfo
        /// </summary>
        public KeyWordHandler() : this(ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>().Context.CurrentUserInfo)
        {
        }

        /// <summary>
        /// Builds the keyword row handler with a logging provider tied to the keyword relation name
        /// and to the given user.
        /// </summary>
        public KeyWordHandler(EsdhUserInfo userInfo)
        {
            this.userInfo = userInfo;
            var relName = GenericHandler<KeyWord>.GetRelationName(typeof(KeyWord));
            handler = new GenericHandler<KeyWord>(null, LoggingProviderFactory.Construct(relName, userInfo));
            enumTypeItemInfoHandler = new EnumTypeItemInfoHandler();
            enumTypeItemsHandler = new Server.EnumType.EnumTypeItemsHandler( );
        }

        private GenericHandler<KeyWord> handler;

        private EnumTypeItemInfoHandler enumTypeItemInfoHandler;
        private EnumTypeItemsHandler enumTypeItemsHandler;

        public KeyWord Get(long id, bool useLock)
        {
            var keyWord = new KeyWord
                {
                    Id = id
                };

            return handler.Read( keyWord, useLock, true );
        }

        public List<KeyWord> Read(long nodeId)
        {
            var @params = new Dictionary<string, object>();
            @params["@nodeId"] = nodeId;
            var keyWord = handler.Read("nodeId = @nodeId", @params);
            return keyWord;
        }

        public void Update(KeyWord keyword)
        {
            handler.Update(keyword);
        }

        /// <summary>
        /// Makes the node's stored keywords match the given list by KeyWordId: new ids are created
        /// on the node, ids no longer wanted are deleted, and ids already stored are left as they
        /// are, with no Update call. For example, stored {1, 2} and wanted {2, 3} creates 3,
        /// deletes 1 and keeps 2. A null list deletes all stored keywords.
        /// </summary>
        public void SetKeyWordList(long nodeId, List<KeyWord> keyWords)
        {
            var existingKeywords = Read(nodeId);

            var keyWordsToUpdate = new Dictionary<int, KeyWord>();
            var existingKeywordsDict = new Dictionary<int, KeyWord>();
            
            foreach (var existingKeyword in existingKeywords)
            {
                // Only the first stored row per KeyWordId enters this lookup, which decides what
                // counts as new.
                if (!existingKeywordsDict.ContainsKey(existingKeyword.KeyWordId))
                    existingKeywordsDict.Add(existingKeyword.KeyWordId, existingKeyword);
            }

            if (keyWords != null)
            {
                foreach (var keyWord in keyWords)
                {
                    // Every incoming id is recorded, even one already stored, because this set
                    // drives the delete pass below.
                    if(!keyWordsToUpdate.ContainsKey(keyWord.KeyWordId))
                        keyWordsToUpdate.Add(keyWord.KeyWordId, keyWord);

                    if (!existingKeywordsDict.ContainsKey(keyWord.KeyWordId))
                    {
                        //The array from the client rely on the selection. This is not sorted - so in order to save keywords with new language
                        //I need to deletate that per keyword item.

                        keyWord.NodeId = nodeId;
                        // The incoming object is bound to this node before it is created, so
                        // callers need not set NodeId.
                        handler.Create(keyWord);
                    }
                }
            }

            //Now -we need delete existing if not exist in later keyWords list
            foreach (var keyWord in existingKeywords)
            {
                // Each stored row whose id is absent from the wanted set is deleted, duplicate
                // rows of that id included.
                if (!keyWordsToUpdate.ContainsKey(keyWord.KeyWordId))
                {
                    handler.Delete(keyWord);
                }
            }
        }

        /// <summary>
        /// Collects, with one query, the distinct KeyWordId values used by rows in the keyword
        /// table across all nodes.
        /// </summary>
        public List<long> GetUsedKeyWordIds()
        {
            var returnList = new List<long>();
            // returns a list of EnumDefItemId's that is used in keyword
            var sql = "select distinct KeyWordId from keyword";
            var dbHandler = new DBHandler();
            var command = dbHandler.BuildCommand(sql);
            var ds = dbHandler.SqlQuery(command);
            foreach (System.Data.DataRow row in ds.Tables[0].Rows)
            {
                returnList.Add((long) row["KeyWordId"]);
            }
            return returnList;
        }

        public KeyWord GetKeywordFromRegistry(int enumTypeItemId)
        {
            var fromRegistry = enumTypeItemInfoHandler.GetItemById(enumTypeItemId, false);
            return GetKeywordFromEnumTypeItem(fromRegistry);
        }
        
        /// <summary>
        /// Looks up each id in the DynamicEnums keyword dictionary. Ids missing from it or mapped
        /// to null are skipped without error, and results keep the input order. The parent title
        /// comes from the same dictionary and is empty when there is no parent or the parent is not
        /// in it.
        /// </summary>
        public List<KeyWord> GetKeywordsFromRegistry(List<int> enumTypeItemIds)
        {
            var keywords = DynamicEnums.Impl.KeyWords();
            var keywordsToReturn = new List<KeyWord>();
            foreach (var e in  enumTypeItemIds)
            {
                if (keywords.ContainsKey(e))
                {
                    var keyword = keywords[e];
                    if (keyword != null)
                    {
                        var keywordInfo = new KeyWord(keyword, keyword.ParentId.HasValue && keywords.ContainsKey(keyword.ParentId.Value) ? keywords[keyword.ParentId.Value].Title : "");
                        keywordsToReturn.Add(keywordInfo);
                    }
                }

            }
            return keywordsToReturn;

        }


        /// <summary>
        /// A null item gives null. Otherwise the parent is fetched in localized form; with no
        /// parent id, or when that lookup gives null, ParentId becomes -1 and ParentTitle null.
        /// </summary>
        public KeyWord GetKeywordFromEnumTypeItem(EnumTypeItemInfo item)
        {
            if (item != null)
            {
                var parent = (item.ParentId.HasValue ? enumTypeItemsHandler.GetItemByIdLocalized(item.ParentId.Value, false) : null);
                var keyword = new KeyWord()
                {
                    KeyWordTitle = item.Title,
                    KeyWordId = item.Id,
                    ParentId = parent != null ? parent.Id : -1,
                    ParentTitle = parent != null ? parent.Title : null,
                    Abbreviation = item.Abbreviation
                };

                return keyword;
            }

            return null;
        }

        public List<KeyWord> GetKeywordsFromTitlePath(List<string> titlePaths, char delimiter = '/')
        {
            var keywords = new List<KeyWord>();
            foreach (var titlePath in titlePaths)
                keywords.Add(GetKeywordFromTitlePath(titlePath, delimiter));
            return keywords;
        }

        /// <summary>
        /// Splits the path on the delimiter and matches the first segment among active root items
        /// (parentId NULL); KeywordPathSearch then walks the remaining segments down through the
        /// children.
        /// </summary>
        public KeyWord GetKeywordFromTitlePath(string titlePath, char delimiter = '/')
        {

            var splitPath = titlePath.Split(delimiter);
            var handler = new GenericHandler<EnumTypeItemInfo>();
            var keySearch = handler.Read(GetActiveDossierKeywordSearchstring + " AND parentId is NULL", splitPath[0]);
            return GetKeywordFromEnumTypeItem(KeywordPathSearch(keySearch, 1, splitPath, handler));
        }

        public List<KeyWord> CreateKeyWordList(string keywordCode, char delimiter = '/')
        {
            return CreateKeyWordList(new List<string>() { keywordCode }, delimiter);
        }

        public List<KeyWord> CreateKeyWordList(List<string> keywordCodes, char delimiter = '/')
        {
            var keywordList = new List<KeyWord>();
            // A null list gives an empty result, and null or empty codes are skipped.
            foreach (var keywordCode in keywordCodes ?? new List<string>())
            {
                if (!string.IsNullOrEmpty(keywordCode))
                {
                    var keywordToAdd =
                            LinqTakeFirstNotThrowsExtensions.TakeFirstNotThrows(
                                new Func<List<KeyWord>>[] { () => GetKeywordsByTitlePath(keywordCode, delimiter) });

                    // A null result, or any count other than one, is reported as an unknown
                    // keyword through a ValidationException naming the code.
                    if (keywordToAdd == null || keywordToAdd.Count != 1)
                        throw new ValidationException("Unknown keyword '{0}'.", keywordCode);

                    keywordList.Add(keywordToAdd[0]);
                }
            }
            return keywordList;
        }

        public List<KeyWord> GetKeywordsByTitlePath(string titlePath, char delimiter)
        {
            return GetKeywordsFromTitlePath(new List<string>() { titlePath }, delimiter);
        }

        /// <summary>
        /// Recursive step where items holds the matches for segment index-1; no match or more than
        /// one match throws. For "A/B", the root match for "A" arrives with index 1. Since the path
        /// has two segments, the children of A titled "B" are read and passed on with index 2.
        /// There the length equals the index, the title is compared with the last segment, and the
        /// item is returned only if Applicable, else an ArgumentException is thrown.
        /// </summary>
        private EnumTypeItemInfo KeywordPathSearch(List<EnumTypeItemInfo> items, int index, string[] splitPath, GenericHandler<EnumTypeItemInfo> handler)
        {
            if (items.Count == 0)
                throw new MissingResourceException(string.Format("Keyword: '{0}' does not exist or is inactive", splitPath));

            if (items.Count > 1)
                throw new ArgumentException(string.Format("Keyword: '{0}' is duplicated. I don't know which to choose", splitPath));

            if (splitPath.Length == index && items[0].Title == splitPath[splitPath.Length-1])
            {
                if (items[0].Applicable)
                {
                    return items[0];
                }
                else
                {
                    throw new ArgumentException(string.Format("Keyword '{0}' is not applicable", splitPath));
                }
            }
            else
            {
                // Children are matched by parent id, so the same title under another parent is not
                // found; the title fills @param1 and the parent id @param2.
                var result2 = handler.Read(GetActiveDossierKeywordSearchstring + " AND parentId = @param2",
                      splitPath[index], items[0].Id);

                return KeywordPathSearch(result2, index = index + 1, splitPath, handler);
            }
        }

        private string GetActiveDossierKeywordSearchstring
        {
            // An item counts only if its active flag is set and the current database time lies
            // strictly between activeFromDate and activeToDate.
            get { return "typeId = 'Keyword' AND title = @param1 AND active = 1 AND activeFromDate < GETDATE() AND activeToDate > GETDATE()"; }
        }

        /// <summary>
        /// Will override all existing keywords for target node id 
        /// </summary>
        /// <param name="sourceNodeId"></param>
        /// <param name="targetNodeId"></param>
        public void ReplaceKeywordsForNode(long sourceNodeId, long targetNodeId)
        {
            // The source rows become the wanted list, so keywords on the target that the source
            // lacks are deleted.
            var srcKeys = Read(sourceNodeId);
            SetKeyWordList(targetNodeId, srcKeys);
        }

        /// <summary>
        /// Unlike the path search, no active or date filter applies here. An unknown external id
        /// gives null, and when several items share it, the first is used.
        /// </summary>
        public KeyWord GetKeywordFromExternalId(string externalId)
        {
            var searchHandler = new GenericHandler<EnumTypeItemInfo>();
            var keySearch = searchHandler.Read(
                "typeId = 'Keyword' AND ExternalId = @param1", externalId);

            if (keySearch.IsNullOrEmpty())
                return null;

            return GetKeywordFromEnumTypeItem(keySearch.First());
        }
    }
}
