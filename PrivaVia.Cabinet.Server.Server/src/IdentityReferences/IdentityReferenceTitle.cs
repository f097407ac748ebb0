/*
 * Stores a title identity reference that adds one Title string to IdentityReference. The args
 * constructor runs the base first and then copies Title. ToDTO fills the shared DTO fields through
 * PopulateDTO before it sets Title. AddToDefinition adds an entry to the definition's Titles list.
 * IsEqual needs the same subtype, base equality and an exact string match on Title.
 */
using PrivaVia.Cabinet.Server.Server.IdentityReferences.IdentityReferencesParsing;
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common;
using PrivaVia.Product.F2.Common.IdentityReferences;
using Newtonsoft.Json;
using static PrivaVia.Product.F2.Common.EsdhPartySearchArguments;
using PrivaVia.Cabinet.Server.Server.Party;


namespace PrivaVia.Cabinet.Server.Server.IdentityReferences
{
    [Relation("IdentityReferenceTitle", BaseTypeRelationColumn = "IdentityReferenceId")]
    public class IdentityReferenceTitle : IdentityReference
    {
        
        public string Title { get; set; }

        /// <summary>
        /// Leaves Title null until it is set or the args constructor is used.
        /// </summary>
        public IdentityReferenceTitle()
        {

        }
        public IdentityReferenceTitle(CreateOrUpdateTitleIdentityReferenceArgs args) : base(args)
        {
            Title = args.Title;
        }

        public override IdentityReferenceDTO ToDTO()
        {
            IdentityReferenceTitleDTO result = new IdentityReferenceTitleDTO();
            PopulateDTO(result);
            result.Title = Title;

            return result;
        }

        public override void AddToDefinition(IdentityReferencesDefinition idRefsDef)
        {
            // The definition entry stores the title in a property named TitleKey, so the names on
            // the two sides differ.
            idRefsDef.Titles.Add(new IdentityReferencesStringDefinition
            {
                Reference = Reference,
                TitleKey = Title
            });
        }

        public override bool IsEqual(IdentityReference idRef)
        {
            if (idRef is IdentityReferenceTitle titleRef)
            {
                return base.IsEqual(idRef)
                       && Title == titleRef.Title;
            }

            // A reference of any other subtype is never equal, even with matching base fields.
            return false;
        }
    }
}
