/*
 * TryParse-style delegates with one to three contravariant inputs; each returns success and passes
 * the parsed value out.
 */
using System.Diagnostics.CodeAnalysis;

namespace PrivaVia.Parsing
{
   public delegate bool TryParseDelegate<in A, B>(A a, out B b);

   public delegate bool TryParseDelegate<in A, in B, C>(A a, B b, out C c);

   public delegate bool TryParseDelegate<in A, in B, in C, D>(A a, B b, C c, out D d);
}
