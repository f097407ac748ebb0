using PrivaVia.Database.Generic;
namespace PrivaVia.DataLifecycleManagement
{
    /// <summary>
    /// These types are used to determine the current installation state of DLM.
    /// </summary>
    public enum DLMStateType
    {
        /// <summary>
        /// Stored as its integer position, so member order must stay fixed.
        /// </summary>
        Installed,
        UnInstalled
    }

    /// <summary>
    /// This codelements represents the state of the DLM installation.
    ///
    /// A database table is used to store this data more persistently.
    /// </summary>
    public class DLMState : Product.F2.Common.GenericBase
    {    
        /// <summary>
        /// Unique identifier
        /// </summary>
        [Mapping(Field.PrimaryKey)]
        public int Id { get; set; }

        /// <summary>
        /// Storage type determining the installation state
        /// </summary>
        public DLMStateType State { get; set; }
    }
}
