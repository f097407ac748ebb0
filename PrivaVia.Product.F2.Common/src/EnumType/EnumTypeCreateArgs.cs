namespace PrivaVia.Product.F2.Common.EnumType
{
    /// <summary>
    /// Args for creating a new generic enum type item. 
    /// </summary>    
    public class EnumTypeCreateArgs
    {        
        /// <summary>
        /// This might turn out to be obsolete, so dont count on using it as long as we dont have specified exactly how to use it
        /// </summary>
        public int? ParentId { get; set; }

        /// <summary>
        /// Needed in order to load the right list of parents for examination. <see cref="EnumTypesDefinition"/>
        /// </summary>
        public string TypeId { get; set; }

        /// <summary>
        /// The localizable title, rich text
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// External id is used by external systems to referer to these systems; this needs to entirely be free for external systems to decide.
        /// </summary>
        public string ExternalId { get; set; }
    }
}
