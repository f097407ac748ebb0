namespace PrivaVia.Utility
{
    /// <summary>
    /// Base of typed ids: wraps the raw id value so ids of different kinds are not mixed.
    /// </summary>
    public abstract class Identity<T>
    {
        public T Id { get; }

        protected Identity(T id)
        {
            Id = id;
        }
    }
}
