using System;
using PrivaVia.Log;
using System.Threading;

namespace PrivaVia.Utility
{
  /// <summary>
  /// Methods and helpers for working async and aggregating results.
  /// Transparent in the sense that you usually dont have to know what thread you fetch the results on.
  /// </summary>
  public static class AsyncOperation
  {
    /// <summary>
    /// Run a function asynchronously with supplied arguments. Fetch results at callback.
    /// </summary>
    /// <typeparam name="TArgs"></typeparam>
    /// <typeparam name="TResult"></typeparam>
    /// <param name="workToBeDone"></param>
    /// <param name="cbMethod"></param>
    /// <param name="args"></param>
    /// <returns></returns>
    public static AsyncResult<TArgs, TResult> Run<TArgs, TResult>(Func<TArgs, AsyncResult<TArgs, TResult>, TResult> workToBeDone, AsyncCallback<TArgs, TResult> cbMethod, TArgs args)
    {
      // The work function receives the AsyncResult itself as its second argument, so it can reach
      // the operation it runs in.
      return new AsyncResult<TArgs, TResult>(workToBeDone, cbMethod, args);
    }

    /// <summary>
    /// Run a function and fetch results at async callback.
    /// </summary>
    /// <typeparam name="TResult"></typeparam>
    /// <param name="workToBeDone"></param>
    /// <param name="cbMethod"></param>
    /// <returns></returns>
    public static AsyncResult<TResult> Run<TResult>(Func<AsyncResult<TResult>, TResult> workToBeDone, Action<AsyncResult<TResult>> cbMethod)
    {
      return new AsyncResult<TResult>(workToBeDone, cbMethod);
    }

    /// <summary>
    /// Run a function asynchronously with supplied arguments. Fetch results at callback.
    /// </summary>
    /// <typeparam name="TArgs"></typeparam>
    /// <typeparam name="TResult"></typeparam>
    /// <param name="workToBeDone"></param>
    /// <param name="cbMethod"></param>
    /// <param name="args"></param>
    /// <returns></returns>
    public static AsyncResult<TArgs, TResult> Run<TArgs, TResult>(Func<TArgs, TResult> workToBeDone, AsyncCallback<TArgs, TResult> cbMethod, TArgs args)
    {
      return new AsyncResult<TArgs, TResult>(workToBeDone, cbMethod, args);
    }

    /// <summary>
    /// Run a function and fetch results at callback.
    /// </summary>
    /// <typeparam name="TResult"></typeparam>
    /// <param name="workToBeDone"></param>
    /// <param name="cbMethod"></param>
    /// <returns></returns>
    public static AsyncResult<TResult> Run<TResult>(Func<TResult> workToBeDone, Action<AsyncResult<TResult>> cbMethod)
    {
      return new AsyncResult<TResult>(workToBeDone, cbMethod);
    }

    /// <summary>
    /// Run an action and execute provides callback after execution.
    /// </summary>
    /// <param name="workToBeDone"></param>
    /// <param name="cbMethod"></param>
    public static void Run(Action workToBeDone, Action cbMethod)
    {
      // The action is wrapped as a function returning true to reuse the generic machinery. The
      // result is discarded, and no handle is returned to the caller.
      new AsyncResult<bool>(
        () =>
        {
          workToBeDone();
          return true;
        },
        (_) => cbMethod()
        );
    }

    /// <summary>
    /// Takes an action and a callback function that provides an action to take in the case of action failure (exception thrown)
    /// </summary>
    /// <typeparam name="TArgs"></typeparam>
    /// <param name="workToBeDone"></param>
    /// <param name="args"></param>
    /// <param name="errorHandling"></param>
    public static void Fire<TArgs>(Action<TArgs> workToBeDone, TArgs args, Func<Action, bool> errorHandling)
    {
      // The bool returned by errorHandling is discarded. It receives a delegate, so it decides
      // whether and when results are fetched.
      new AsyncResult<object>(
        (o) =>
        {
          workToBeDone(args);
          // This return value is only a placeholder, since the action produces no result.
          return false;
        },
        (res) => errorHandling(() => res.FetchResultsFromAsyncOperation())
      );
    }

    /// <summary>
    /// Fire an async operation without waiting and fetching results.
    /// </summary>
    /// <typeparam name="TArgs"></typeparam>
    /// <param name="workToBeDone"></param>
    /// <param name="args"></param>
    public static void Fire<TArgs>(Action<TArgs> workToBeDone, TArgs args)
    {
      // The empty callback means results are never fetched.
      new AsyncResult<object>(
        (o) =>
        {
          workToBeDone(args);
          return false;
        },
        (__) => { }
        );
    }

    /// <summary>
    /// Delay the execution of an action by delayInMs miliseconds from a taskThread.
    /// </summary>
    /// <param name="delayInMs"></param>
    /// <param name="action"></param>
    public static void Delay(int delayInMs, Action action)
    {
      new AsyncResult<object>(
        (args) =>
        {
          // The sleep holds a worker thread for the whole delay. A value of -1 sleeps forever, and
          // other negative values throw ArgumentOutOfRangeException.
          Thread.Sleep(delayInMs);
          return null;
        },
        (result) => action()
      );
    }

    /// <summary>
    /// Delay the execution of an action by delayInMs miliseconds in a taskThread.
    /// </summary>
    /// <param name="delayInMs"></param>
    /// <param name="action"></param>
    public static AsyncResult<object> Delay(int delayInMs, Action<AsyncResult<object>> action)
    {
      // The handle is returned, and the same object is handed to the action once the delay ends.
      return new AsyncResult<object>(
        (args) =>
        {
          Thread.Sleep(delayInMs);
          return null;
        },
        (result) => action(result)
      );
    }
  }

  /// <summary>
  /// Specialization of async operation with one arg (object).
  /// </summary>
  /// <typeparam name="TResult"></typeparam>
  public class AsyncResult<TResult> : AsyncResult<object, TResult>
  {
    /// <summary>
    /// The base class receives the instance as AsyncResult&lt;object, TResult&gt;. Casting it back
    /// is valid because the instance is always this derived type.
    /// </summary>
    public AsyncResult(Func<AsyncResult<TResult>, TResult> workToBeDone, Action<AsyncResult<TResult>> cbMethod)
      : base(
          (_, result) => workToBeDone((AsyncResult<TResult>)result),
          (result) => cbMethod((AsyncResult<TResult>)result),
          null
        )
    {

    }

    /// <summary>
    /// The work takes no input, so both the args and the result handle are ignored.
    /// </summary>
    public AsyncResult(Func<TResult> workToBeDone, Action<AsyncResult<TResult>> cbMethod)
      : base(
          (_, result) => workToBeDone(),
          (result) => cbMethod((AsyncResult<TResult>)result),
          null
        )
    {

    }
  }
}
