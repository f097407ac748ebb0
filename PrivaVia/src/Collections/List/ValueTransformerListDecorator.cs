using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace PrivaVia.Collections.List
{
  /// <summary>
  /// Read-only view of a list that passes each item through a transformer; the transformer runs on
  /// every read and nothing is cached.
  /// </summary>
  public class ValueTransformerListDecorator<Tin, Tout> : IReadOnlyList<Tout>
  {
    readonly IReadOnlyList<Tin> Decoratee;
    readonly Func<Tin, Tout> ValueTransformer;

    public ValueTransformerListDecorator(IReadOnlyList<Tin> decoratee, Func<Tin, Tout> valueTransformer)
    {
      Decoratee = decoratee;
      ValueTransformer = valueTransformer;
    }

    public Tout this[int index] => ValueTransformer(Decoratee[index]);

    public int Count => Decoratee.Count;

    public IEnumerator<Tout> GetEnumerator() => Decoratee.Select(ValueTransformer).GetEnumerator();

    IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
  }
}
