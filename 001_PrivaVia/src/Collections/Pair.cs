namespace PrivaVia.Collections
{
    /// <summary>
    /// Two values that serialize as a unit (a KeyValuePair does not, through XmlSerializer).
    /// </summary>
    public class Pair<T1, T2>
    {
        public T1 First { get; set; }
        public T2 Second { get; set; }

        public Pair() { }

        public Pair(T1 first, T2 second)
        {
            First = first;
            Second = second;
        }
    }
}
