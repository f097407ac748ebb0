using System;

namespace PrivaVia.Product.F2.Common.EnumType
{
    /// <summary>
    /// Args for updating/creating a e.g. action code. Used in management window.
    /// </summary>
    public class CreateOrUpdateEnumTypeItemArgs : IUserConfirmationArgs
    {
        /// <summary>
        /// If set, we'll load the existing enum type item and overwrite all provided fields.
        /// </summary>
        public int? EnumTypeItemId { get; set; }

        /// <summary>
        /// Short id that users uses a lot
        /// </summary>
        public string        Abbreviation { get; set; }
        /// <summary>
        /// Applicable and Active are plain bools, so a value the client omits arrives as false, not
        /// as absent.
        /// </summary>
        public bool          Applicable { get; set; }
        public string        Color { get; set; }
        /// <summary>
        /// Either end of the active range may be null. This class does not enforce that ActiveFrom
        /// comes before ActiveTo.
        /// </summary>
        public DateTime?     ActiveFrom { get; set; }
        public DateTime?     ActiveTo { get; set; }
        public bool          Active { get; set; }
        public string        Title { get; set; }
        public string        Description { get; set; }

        /// <summary>
        /// Comes from IUserConfirmationArgs and stays false unless the client sets it.
        /// </summary>
        public bool          Confirmed { get; set; }

        /// <summary>
        /// External id is used by external systems to referer to these systems; this needs to entirely be free for external systems to decide.
        /// </summary>
        public string        ExternalId { get; set; }

        /// <summary>
        /// This might turn out to be obsolete, so dont count on using it as long as we dont have specified exactly how to use it
        /// </summary>
        public int? ParentId { get; set; }

        /// <summary>
        /// Needed in order to load the right list of parents for examination
        /// </summary>        
        public string TypeId { get; set; }

        
    }
}
