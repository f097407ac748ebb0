/*
 * Internal item type that adds a Title string to IdentityReferencesItem. Unlike the task-guide
 * item, it sets no Type in a constructor.
 */
using PrivaVia.Cabinet.Server.Server.IdentityReferences.IdentityReferencesParsing;
using PrivaVia.Database.Generic;
using PrivaVia.Product.F2.Common.IdentityReferences;
using Newtonsoft.Json;

namespace PrivaVia.Cabinet.Server.Server.IdentityReferences
{
    class IdentityReferencesStringItem : IdentityReferencesItem
    {
        public string Title { get; set; }
    }
}
