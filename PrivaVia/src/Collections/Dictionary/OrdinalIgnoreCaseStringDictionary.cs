/*
 * String-keyed dictionary that compares keys by ordinal value ignoring case, so "Key" and "KEY"
 * reach the same entry; the copying constructor throws if the source has keys that differ only in
 * case.
 */
using System;
using System.Collections.Generic;

namespace PrivaVia.Collections.Dictionary
{
  public class OrdinalIgnoreCaseStringDictionary<T> : Dictionary<string, T>
  {
    public OrdinalIgnoreCaseStringDictionary() : base(StringComparer.OrdinalIgnoreCase) { }
    public OrdinalIgnoreCaseStringDictionary(Dictionary<string, T> dict) : base(dict, StringComparer.OrdinalIgnoreCase) { }
  }
}
