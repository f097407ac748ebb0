using System;

namespace PrivaVia.Utility
{
    /// <summary>
    /// This struct is for right-open intervals.
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public struct Interval<T> where T : IComparable<T>
    {
        public readonly T Start;
        public readonly T End;
        public Interval(T start, T end)
        {
            // start == end is allowed and gives an empty interval.
            if (start.CompareTo(end) > 0) throw new ArgumentOutOfRangeException($"Cannot construct negative interval ({start},{end})");
            Start = start;
            End = end;
        }

        /// <summary>
        /// Example: (1,3) contains 1 and 2 but not 3.
        /// </summary>
        public bool Contains(T element) => Start.CompareTo(element) <= 0
            // To provide that leaving empty interval (x,x), nothing is contained.
            && element.CompareTo(End) < 0;

        public override string ToString()
        {
            return $"({Start},{End})";
        }
    }
}
