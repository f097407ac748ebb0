/*
 * Stores a task-guide identity reference as a subtype of IdentityReference that adds one string
 * key to the base fields. The args constructor lets the base copy the shared arguments first, then
 * takes the key. ToDTO lets PopulateDTO fill the shared DTO fields before it sets the key.
 * AddToDefinition appends the reference name and key to the definition's TaskGuides list. IsEqual
 * needs the same subtype, base equality and an exact string match on the key.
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
    [Relation("IdentityReferenceTaskGuide", BaseTypeRelationColumn = "IdentityReferenceId")]
    public class IdentityReferenceTaskGuide : IdentityReference
    {
        
        public string TaskGuideKey { get; set; }

        /// <summary>
        /// Leaves TaskGuideKey null; the args constructor is the path that sets it.
        /// </summary>
        public IdentityReferenceTaskGuide()
        {

        }
        public IdentityReferenceTaskGuide(CreateOrUpdateTaskGuideIdentityReferenceArgs args) : base(args)
        {
            TaskGuideKey = args.TaskGuideKey;
        }

        public override IdentityReferenceDTO ToDTO()
        {
            IdentityReferenceTaskGuideDTO result = new IdentityReferenceTaskGuideDTO();
            PopulateDTO(result);
            result.TaskGuideKey = TaskGuideKey;

            return result;
        }

        public override void AddToDefinition(IdentityReferencesDefinition idRefsDef)
        {
            // TaskGuides must already exist: the key-taking IdentityReferencesDefinition
            // constructor creates it, but the parameterless one leaves it null.
            idRefsDef.TaskGuides.Add(new IdentityReferencesTaskGuideDefinition
            {
                Reference = Reference,
                TaskGuideKey = TaskGuideKey
            });
        }

        public override bool IsEqual(IdentityReference idRef)
        {
            // The type test runs before base.IsEqual so the key can be read from the matched
            // instance.
            if (idRef is IdentityReferenceTaskGuide taskGuide)
            {
                return base.IsEqual(idRef)
                       && TaskGuideKey == taskGuide.TaskGuideKey;
            }

            // A reference of any other subtype is never equal, even when every base field matches.
            return false;
        }
    }
}
