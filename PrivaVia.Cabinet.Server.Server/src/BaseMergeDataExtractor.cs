/*
 * Builds merge-field dictionaries for document templates from keywords, parties and field-data
 * values, keyed by lowercase names with an optional prefix. Subclasses call the protected helpers
 * and combine the resulting Hashtables. Party fields are delegated to a shared party extractor
 * created in the constructor. Values can optionally be HTML-encoded and converted to HTML text,
 * and finished data can be dumped to a file when a path is configured.
 */
using PrivaVia.Castle;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.CurrentUser;
using System.Collections;
using System.Collections.Generic;
using PrivaVia.Product.F2.Common.MergeFields;
using System.Linq;
using System.Web;
using PrivaVia.Cabinet.Server.Server.EnumType;
using PrivaVia.StringUtility;
using PrivaVia.Utility;
using PrivaVia.Cabinet.Server.Server.Party;
using PrivaVia.Cabinet.Server.Server.FieldData;

namespace PrivaVia.Cabinet.Server.Server;

public class BaseMergeDataExtractor
{
    protected PartyMergeDataExtractor PartyMergeDataExtractor;

    public BaseMergeDataExtractor()
    {
        PartyMergeDataExtractor = new PartyMergeDataExtractor();
    }

    private ICurrentUserService CurrentUserService => ObjectContainer.PrivaViaInstance.Resolve<ICurrentUserService>();
    private ICurrentUserInformation CurrentUserInformation => CurrentUserService.Context;
    protected EsdhUserInfo CurrentUserInfo => CurrentUserInformation.CurrentUserInfo;

    protected Hashtable ExtractKeyWordsMergeData(long nodeId, string keyPrefix, bool htmlEscapeMergefields = false)
    {
        var handler = new KeyWordHandler();
        var keyWords = handler.Read(nodeId);

        if (keyWords.Count == 0)
        {
            return new Hashtable();
        }

        // Only one keyword per parent is used: the first one found for each distinct ParentId.
        var uniqueKeyWordParents = keyWords.Select(kw => kw.ParentId).Distinct();
        var dic = new Hashtable();
        var enumHandler = new EnumTypeItemsHandler();
        foreach (var parentId in uniqueKeyWordParents)
        {
            var keyWord = keyWords.FirstOrDefault(w => w.ParentId == parentId);
            if (keyWord == null)
            {
                continue;
            }

            // The parent is an enumeration item whose localized title becomes the field name;
            // parents without an item are skipped.
            var ndk = enumHandler.GetItemByIdLocalized(keyWord.ParentId, false);
            if (ndk == null)
            {
                continue;
            }

            var key = string.IsNullOrEmpty(keyPrefix) ? ndk.Title : keyPrefix + ndk.Title;
            // Example: prefix "doc_" and title "Priority" give key "doc_priority". Two parents
            // whose titles lowercase alike overwrite each other, and the later one wins. When
            // escaping, the keyword title is HTML-encoded before it is converted to HTML text.
            dic[key.ToLower()] = htmlEscapeMergefields ? HtmlTagCleaner.ConvertText2HTML(HttpUtility.HtmlEncode(keyWord.KeyWordTitle)) : keyWord.KeyWordTitle;
        }

        return dic;
    }


    protected string EnumerationOrdinalToLiteral(int Id)
    {
        var name = DynamicEnumHandler.GetEnumName(Id);
        return name;
    }

    protected void DumpFields(Hashtable mergeData)
    {
        try
        {
            // An empty or missing path disables dumping. Any exception, including one from the
            // cast or the dump, is discarded and leaves the merge data unchanged.
            var filepath = (string)MergeFieldAppSettings.FilePath;
            if (!string.IsNullOrEmpty(filepath))
            {
                MergeFieldDumper.DumpMergeFields(filepath, mergeData);
            }
        }
        catch
        {
        }
    }

    /// <summary>
    /// Method used for parties from dossier and parties from registry
    /// </summary>
    protected void AddPartiesToMergeData(Hashtable mergeData, List<EsdhParty> partyList,
        string keyPrefix, bool PartyFromDossier, bool PartyFromRegistry, bool htmlEscapeMergefields = false)
    {
        // Each party gets an index-based prefix in list order, e.g. "party_" becomes "party_0_",
        // then "party_1_". An empty list adds nothing.
        for (var i = 0; i < partyList.Count; i++)
        {
            var party = partyList[i];
            var currentkeyPrefix = keyPrefix + i.ToString() + "_";
            AddPartyToMergeData(mergeData, party, currentkeyPrefix, PartyFromDossier, PartyFromRegistry, htmlEscapeMergefields);
        }
    }

    /// <summary>
    /// Method used for parties from dossier and parties from registry
    /// </summary>
    public void AddPartyToMergeData(Hashtable mergeData, EsdhParty party,
        string keyPrefix, bool PartyFromDossier, bool PartyFromRegistry, bool htmlEscapeMergefields = false)
    {
        if (party != null)
        {
            // Both sources may be applied to the same party. Dossier fields carry the node-party
            // suffix and pass true as the last flag; registry fields have no suffix and pass
            // false.
            if (PartyFromDossier)
            {
                PartyMergeDataExtractor.AddSinglePartyToMergeData(party, keyPrefix, MergeFieldConstants.NodePartySuffix, mergeData, htmlEscapeMergefields, true);
            }
            if (PartyFromRegistry && party.DocId.HasValue)
            {
                // Falls back to the given party when the registry lookup returns null; parties
                // without DocId get no registry fields.
                var partyDataReg = EsdhPartyHandler.GetPartyFromPartyRegistry(party.DocId.Value, null, CurrentUserInfo) ?? party;
                PartyMergeDataExtractor.AddSinglePartyToMergeData(partyDataReg, keyPrefix, "", mergeData, htmlEscapeMergefields, false);
            }
        }
    }

    /// <param name="party">The party data. If not specified, the value will be fetched from the party handler</param>
    public Hashtable ExtractPartyFieldData(long docId, string keyPrefix, bool htmlEscapeMergefields = false, EsdhParty? party = null)
    {
        // The document id is turned into the correlation id used by the field data service.
        var correlationId = PrivaVia.Product.F2.Common.EsdhParty.CreateCorrelationId(docId);
        return ExtractFieldData(correlationId, keyPrefix, htmlEscapeMergefields, party);
    }

    /// <summary>
    /// Based on a correlation id, returns the key value pairs of the field data service
    /// </summary>
    /// <param name="correlationId">A correlationId from the correlationId field</param>
    /// <param name="keyPrefix">The merge field prefix to use. E.g party_1_ (see <see cref="PrivaVia.Product.F2.Common.OstFunctions.GetRulesMergeFieldWithoutBrackets"/>)</param>
    /// <param name="htmlEscapeMergefields">Whether the resulting key values should be html encoded</param>
    /// <param name="party">The party data. If not specified, the value will be fetched from the party handler</param>
    protected Hashtable ExtractFieldData(string correlationId, string keyPrefix, bool htmlEscapeMergefields = false, EsdhParty? party = null)
    {
        var dic = new Hashtable();
        var service = new FieldDataService();
        var values = service.GetFromCorrelationId(correlationId, party: party);

        foreach (var val in values)
        {
            // Null values become an empty string and are never escaped. Keys follow the same
            // lowercase prefix-plus-key pattern, e.g. "party_1_" and "Name" give "party_1_name".
            dic[(keyPrefix + val.Key).ToLower()] = val.Value == null ? "" : 
                htmlEscapeMergefields ? HtmlTagCleaner.ConvertText2HTML(HttpUtility.HtmlEncode(val.Value)) : val.Value;
        }
        return dic;
    }
}
