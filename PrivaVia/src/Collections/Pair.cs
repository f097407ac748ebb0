namespace PrivaVia.Collections
{
    /// <summary>
    /// Two values kept together, in a form that serializers can write and read back.
    /// </summary>
    public class Pair<TFirst, TSecond>
    {
        public TFirst First { get; set; }
        public TSecond Second { get; set; }

        public Pair()
        {
        }

        public Pair(TFirst first, TSecond second)
        {
            First = first;
            Second = second;
        }
    }
}
