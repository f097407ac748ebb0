using System;
using System.Collections.Generic;

namespace PrivaVia.Retry
{
  /// <summary>
  /// A retrier that uses a simple linear backoff algorithm. 
  /// This is a heuristic algorithm and will probably not
  /// serve a purpose outside prototyping.
  /// </summary>
  public class LinearBackoffRetrier
  {
    public int Attempted { get; private set; } = 0;

    public TimeSpan BackoffBase { get; }

    public int MaxAttempts { get; }

    /// <summary>
    /// Each predicate decides whether a given exception counts as retryable.
    /// </summary>
    public IReadOnlyList<Func<Exception, bool>> RetryableExceptions { get; }

    public LinearBackoffRetrier(TimeSpan backoffBase, int maxAttempts, IReadOnlyList<Func<Exception, bool>> retryableExceptions)
    {
      BackoffBase = backoffBase;
      MaxAttempts = maxAttempts;
      RetryableExceptions = retryableExceptions;
    }

    /// <summary>
    /// The cast does not copy the params array, so later writes to that array show through
    /// RetryableExceptions.
    /// </summary>
    public LinearBackoffRetrier(TimeSpan backoffBase, int maxAttempts, params Func<Exception, bool>[] retryableExceptions)
        : this(backoffBase, maxAttempts, (IReadOnlyList<Func<Exception, bool>>)retryableExceptions)
    {

    }

    private List<Exception> CaughtExceptions = new List<Exception>();
  }
}
