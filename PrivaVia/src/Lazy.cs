/*
 * Helpers that build a System.Lazy<T> from a factory and read its value.
 */
using System;

namespace PrivaVia
{
    public static class Lazy
    {
        public static System.Lazy<T> New<T>(Func<T> func) => new System.Lazy<T>(func);

        public static T GetValue<T>(this System.Lazy<T> src) => src.Value;
    }
}
