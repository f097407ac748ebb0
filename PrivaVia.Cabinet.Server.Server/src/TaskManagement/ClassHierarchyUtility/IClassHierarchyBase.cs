namespace PrivaVia.Cabinet.Server.Server.TaskManagement.ClassHierarchyUtility
{
    /// <summary> Base interface to define a class hierarchy fully </summary>
    public interface IClassHierarchyBase
    {
        /// <summary>
        /// Lifecycle hooks run after a load, save or delete has finished.
        /// </summary>
        long Id { get; }

        void CompleteLoad(object args);

        void CompleteSave(object args);

        void CompleteDelete();
    }
}
