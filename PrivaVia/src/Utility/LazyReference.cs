namespace PrivaVia.Utility
{
    /// <summary>
    /// An object made on first use: Instance creates it with its parameterless constructor the
    /// first time it is read. An unassigned field of this type is ready to use; keep it in a field
    /// (not readonly), so that the instance made is kept.
    /// </summary>
    public struct LazyReference<T> where T : class, new()
    {
        private T instance;

        public T Instance => instance ??= new T();
    }
}
