using System;

namespace PrivaVia.Utility
{
    /// <summary>
    /// Event arguments that carry one value, such as the command a DBHandler has just created.
    /// </summary>
    public class EventArgs<T> : EventArgs
    {
        public T Value { get; }

        public EventArgs(T value)
        {
            Value = value;
        }
    }
}
